namespace Amazon.CloudDrive.Services.Events.Models
{
    /// <summary>
    /// Marker of the events that tell of the sync queue (started, stopped, canceled, enumerating).
    /// </summary>
    public interface ISyncQueueEvent : ICloudDriveEvent
    {
    }
}
