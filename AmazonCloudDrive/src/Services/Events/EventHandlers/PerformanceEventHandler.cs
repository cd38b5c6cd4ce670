/*
 * Observer base for performance events. The non-generic class holds at most one subscription and
 * disposes it on unsubscribe, completion or Dispose, while the generic subclass narrows the stream
 * to events of type T. Errors are ignored unless a subclass overrides OnError.
 */
using System;
using Amazon.CloudDrive.Services.Events.Models;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public abstract class PerformanceEventHandler<T> : PerformanceEventHandler
        where T : IPerformanceEvent
    {
        public abstract void OnNext(T value);

        public override void OnNext(IPerformanceEvent value)
        {
            // Events of any other type are dropped silently, so one stream can feed handlers for
            // different event types.
            if (value is T)
            {
                OnNext((T)value);
            }
        }
    }

    public abstract class PerformanceEventHandler : IPerformanceEventHandler
    {
        /// <summary>
        /// Token from the latest provider.Subscribe call; null until Subscribe gets a non-null
        /// provider.
        /// </summary>
        private IDisposable _unsubscriber;

        public abstract void OnNext(IPerformanceEvent value);

        public virtual void OnError(Exception e)
        {
            // Do nothing by default
        }

        public virtual void Subscribe(IObservable<IPerformanceEvent> provider)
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
