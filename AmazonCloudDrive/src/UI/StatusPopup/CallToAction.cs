namespace Amazon.CloudDrive.UI.StatusPopup
{
    /// <summary>
    /// The action a transfer row of the status popup offers: none, start a backup, or retry
    /// the errored items.
    /// </summary>
    public enum CallToAction
    {
        None,
        StartBackup,
        RetryErrored
    }
}
