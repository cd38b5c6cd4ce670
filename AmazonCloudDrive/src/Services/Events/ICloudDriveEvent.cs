namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// Marker of every event and user intent published on the <see cref="IEventService"/>.
    /// </summary>
    public interface ICloudDriveEvent
    {
    }
}
