namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// Base of the notifications published on the event bus; the type of the subclass tells what to show.
    /// </summary>
    public abstract class CloudDriveNotification : ICloudDriveEvent
    {
    }
}
