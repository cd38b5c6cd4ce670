using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    /// <summary>
    /// Handler of the events of type T whose work is asynchronous: each event starts OnNext without
    /// waiting for the previous one, and a fault is logged rather than ending the subscription.
    /// </summary>
    public abstract class AsyncCloudDriveEventHandler<T> : ICloudDriveEventHandler, IDisposable
        where T : ICloudDriveEvent
    {
        private IDisposable _unsubscriber;

        public abstract Task OnNext(T value);

        public virtual void Subscribe(IObservable<ICloudDriveEvent> provider)
        {
            if (provider != null)
            {
                // Subscribed again (a second start), the handler keeps one subscription, not two.
                _unsubscriber?.Dispose();
                _unsubscriber = provider.OfType<T>().Subscribe(value => OnNext(value).ObserveFaults());
            }
        }

        public virtual void Unsubscribe()
        {
            _unsubscriber?.Dispose();
        }

        public void Dispose()
        {
            Unsubscribe();
        }
    }
}
