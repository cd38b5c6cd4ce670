using System;
using System.Reactive.Linq;

// ReSharper disable once CheckNamespace

namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// An generic base for a conditional <see cref="IEventHandler{TEvent}"/>. When upon receiving an
    /// <see cref="IEventHandler{TEvent}.OnNext"/>, this will first check if the instance has been satisfied,
    /// passing the call through to the derived class only if it hasn't. Thus querying <see cref="IsSatisfied"/>
    /// is expected to be relatively cheap (it is).
    /// </summary>
    public abstract class ConditionalEventHandler<TEvent> : IConditionalEventHandler, IDisposable
    {
        protected readonly ICustomerSettings CustomerSettings;

        /// <summary>
        /// Creates a <see cref="ConditionalEventHandler{TEvent}"/> with the customer settings passed
        /// </summary>
        public ConditionalEventHandler(ICustomerSettings customerSettings)
        {
            CustomerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
        }

        private IDisposable _subscription;

        protected abstract ConditionalEventHandlerKey Key { get; }

        protected virtual IDisposable GetSubscription(IObservable<TEvent> provider) => provider
            .ObserveOn(ReactiveUI.RxApp.TaskpoolScheduler)
            .Subscribe(OnNext, OnError, Unsubscribe);

        /// <summary>
        /// The key is stored with the current time and the map is written back through the setter
        /// so the settings store sees the change; the handler stays satisfied across restarts while
        /// that entry remains.
        /// </summary>
        protected void Satisfy()
        {
            var eventHandlers = CustomerSettings.SatisfiedConditonalEventHandlers;
            eventHandlers[Key] = DateTimeOffset.Now;
            CustomerSettings.SatisfiedConditonalEventHandlers = eventHandlers;

            Unsubscribe();
        }

        public void Subscribe(IObservable<TEvent> provider)
        {
            _ = provider ?? throw new ArgumentNullException(nameof(provider));
            // A second call ends the stored subscription first, so the handler keeps one.
            _subscription?.Dispose();
            _subscription = GetSubscription(provider);
        }

        /// <summary>
        /// <see cref="IObserver{T}.OnError(Exception)"/>
        /// </summary>
        public virtual void OnError(Exception e)
        {
            // Errors are accepted and otherwise ignored unless a derived class overrides this.
            _ = e ?? throw new ArgumentNullException(nameof(e));
        }
        
        public void OnNext(TEvent value)
        {
            _ = value ?? throw new ArgumentNullException(nameof(value));

            // if we are satisfied, allow none of the logic to run
            // but then call unsubscribe and end the subscription
            if (IsSatisfied())
            {
                this.Unsubscribe();
                return;
            }

            OnNextCore(value);
        }

        public virtual bool IsSatisfied()
        {
            // Any entry under the key counts, whatever its stored time.
            return CustomerSettings.SatisfiedConditonalEventHandlers.ContainsKey(Key);
        }

        public virtual void Unsubscribe()
        {
            // Safe to call more than once and before Subscribe.
            _subscription?.Dispose();
        }

        public virtual void Dispose()
        {
            Unsubscribe();
        }

        protected abstract void OnNextCore(TEvent value);
    }
}
