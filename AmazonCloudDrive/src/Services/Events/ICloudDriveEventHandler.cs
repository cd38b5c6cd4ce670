namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// Handler of <see cref="ICloudDriveEvent"/>s; EventHandlerWorker subscribes every registered one to the bus.
    /// </summary>
    public interface ICloudDriveEventHandler : IEventHandler<ICloudDriveEvent>
    {
    }
}
