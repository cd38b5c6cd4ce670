/*
 * Observer base for transfer events, mirroring the performance handler. The non-generic class
 * keeps a single subscription token and disposes it on Unsubscribe, OnCompleted or Dispose. The
 * generic subclass casts and forwards only events of type T, and OnError does nothing unless
 * overridden.
 */
using System;
using System.Reactive.Subjects;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public abstract class TransferEventHandler<T> : TransferEventHandler
        where T : ITransferEvent
    {
        public abstract void OnNext(T value);

        public override void OnNext(ITransferEvent value)
        {
            // Transfer events of other types never reach the typed OnNext.
            if (value is T)
            {
                OnNext((T)value);
            }
        }
    }

    public abstract class TransferEventHandler : ITransferEventHandler
    {
        /// <summary>
        /// Null until Subscribe receives a non-null provider; a null provider leaves any existing
        /// subscription in place.
        /// </summary>
        private IDisposable _unsubscriber;

        public abstract void OnNext(ITransferEvent value);

        public virtual void OnError(Exception e)
        {
            // Do nothing by default
        }

        public virtual void Subscribe(IObservable<ITransferEvent> provider)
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
