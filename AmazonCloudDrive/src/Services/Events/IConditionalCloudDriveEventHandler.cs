namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// Handler of <see cref="ICloudDriveEvent"/>s that is subscribed only while <see cref="IConditionalEventHandler.IsSatisfied"/> is false.
    /// </summary>
    public interface IConditionalCloudDriveEventHandler : IConditionalEventHandler, IEventHandler<ICloudDriveEvent>
    {
    }
}
