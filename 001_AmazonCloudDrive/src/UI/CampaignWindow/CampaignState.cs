namespace Amazon.CloudDrive.UI.CampaignWindow
{
    /// <summary>
    /// Lifecycle of a campaign window. None means it has not launched.
    /// </summary>
    public enum CampaignState
    {
        None,
        Launched,
        Complete,
        Closed
    }
}
