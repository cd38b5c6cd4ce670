using System;
using System.Reactive.Linq;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;

// ReSharper disable once CheckNamespace

namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// Typed-filtering of events, sits on top of ConditionalEventHandler that can receive all
    /// source event types. Derived classes can subscribe for a specific event type instead
    /// of all event types. Exposes an extra <see cref="OnNextCore(TCloudDriveEvent)"/> contract
    /// for derived types.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public abstract class ConditionalCloudDriveEventHandler<TCloudDriveEvent> : ConditionalEventHandler<ICloudDriveEvent>, IConditionalCloudDriveEventHandler
            where TCloudDriveEvent : ICloudDriveEvent
    {
        public ConditionalCloudDriveEventHandler(ICustomerSettings customerSettings) : base(customerSettings)
        {
            _ = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
        }

        /// <summary>
        /// Called only with events already narrowed to TCloudDriveEvent.
        /// </summary>
        protected abstract void OnNextCore(TCloudDriveEvent value);

        protected override IDisposable GetSubscription(IObservable<ICloudDriveEvent> provider)
        {
            // Events are handled on the task pool; completion of the source ends the subscription
            // through Unsubscribe.
            return provider
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Subscribe(OnNextTypeMatch, OnError, Unsubscribe);
        }

        private void OnNextTypeMatch(ICloudDriveEvent value)
        {
            // Events of other types are dropped before OnNext, so they neither reach derived code
            // nor trigger the satisfied check.
            if (value is TCloudDriveEvent e)
            {
                OnNext(e);
            }
        }

        /// <summary>
        /// Narrows the base contract to the typed overload; other events are silently ignored.
        /// </summary>
        override protected void OnNextCore(ICloudDriveEvent value)
        {
            if (value is TCloudDriveEvent e)
            {
                OnNextCore(e);
            }
        }
    }
}
