using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// The app's event bus: every <see cref="ICloudDriveEvent"/> published here reaches the
    /// subscribers of the same instance (it is also registered as IObservable&lt;ICloudDriveEvent&gt;).
    /// </summary>
    public interface IEventService : IEventServiceBase<ICloudDriveEvent>
    {
    }
}
