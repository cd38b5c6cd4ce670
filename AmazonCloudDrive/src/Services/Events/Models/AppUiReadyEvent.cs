namespace Amazon.CloudDrive.Services.Events.Models
{
    /// <summary>
    /// Events that signal the UI is ready in order to finish startup.
    /// </summary>
    public class AppUiReadyEvent : ICloudDriveEvent
    {
    }
}
