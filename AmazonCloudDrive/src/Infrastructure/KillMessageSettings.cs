namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// What the kill-switch or service-unavailable dialog shows: a message, more information and
    /// an optional link the customer may open.
    /// </summary>
    public class KillMessageSettings
    {
        public string Message { get; set; }

        public string Information { get; set; }

        public string Link { get; set; }
    }
}
