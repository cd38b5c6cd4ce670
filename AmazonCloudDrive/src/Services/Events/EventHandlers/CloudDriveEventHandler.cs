using System;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    /// <summary>
    /// Holds the subscription to the event bus so OnCompleted and Dispose can detach it; errors are
    /// ignored unless overridden.
    /// </summary>
    public abstract class CloudDriveEventHandler : ICloudDriveEventHandler, IObserver<ICloudDriveEvent>, IDisposable
    {
        private IDisposable _unsubscriber;

        public abstract void OnNext(ICloudDriveEvent value);

        public virtual void OnError(Exception e)
        {
            // Do nothing by default
        }

        public virtual void Subscribe(IObservable<ICloudDriveEvent> provider)
        {
            if (provider != null)
            {
                // Subscribed again (a second start), the handler keeps one subscription, not two.
                _unsubscriber?.Dispose();
                _unsubscriber = provider.Subscribe(this);
            }
        }

        public virtual void Unsubscribe()
        {
            _unsubscriber?.Dispose();
        }

        public virtual void OnCompleted()
        {
            Unsubscribe();
        }

        public void Dispose()
        {
            Unsubscribe();
        }
    }
}
