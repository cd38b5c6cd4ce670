namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    /// <summary>
    /// Narrows the event bus to T; events of any other type are ignored.
    /// </summary>
    public abstract class CloudDriveEventHandler<T> : CloudDriveEventHandler
        where T : ICloudDriveEvent
    {
        public abstract void OnNext(T value);

        public override void OnNext(ICloudDriveEvent value)
        {
            if (value is T)
            {
                OnNext((T)value);
            }
        }
    }
}
