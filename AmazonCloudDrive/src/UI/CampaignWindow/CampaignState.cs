namespace Amazon.CloudDrive.UI.CampaignWindow
{
    /// <summary>
    /// Lifecycle of a campaign window. None means it has not launched; it is also the reset
    /// value set before each showing. Only Closed and Complete trigger any action.
    /// </summary>
    public enum CampaignState
    {
        None,
        Launched,
        Complete,
        Error,
        Closed
    }
}
