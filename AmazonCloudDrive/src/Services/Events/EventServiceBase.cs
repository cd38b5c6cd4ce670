/*
 * Relays events of one type from publishers to subscribers through two subjects. Publish pushes
 * into the producer subject, which is observed on the injected scheduler and forwarded to the
 * consumer subject that IObservable subscribers attach to. Each forwarded event is timed across
 * all of its consumers' handling. Any event over the limit is logged as an error. Dispose tears
 * down the forwarding subscription and both subjects together.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Serilog;

// ReSharper disable once CheckNamespace
// ReSharper disable RedundantUsingDirective

namespace Amazon.CloudDrive.Services.Events
{
    public partial class EventServiceBase<TEvent> : IEventServiceBase<TEvent>
    {
        /// <summary>
        /// Subject that subscribers attach to; being a plain Subject, it gives late subscribers
        /// none of the earlier events.
        /// </summary>
        private readonly Subject<TEvent> _consumers;
        /// <summary>
        /// Subject that Publish writes into; its values reach _consumers only after hopping to the
        /// scheduler.
        /// </summary>
        private readonly Subject<TEvent> _producers;
        /// <summary>
        /// Holds the forwarding subscription first and then both subjects, so one Dispose call
        /// stops forwarding and releases both.
        /// </summary>
        private readonly CompositeDisposable _disposable;

        protected ILogger Logger { get; }

        // Handlers taking longer than this on one event are logged by LogLongerRunningOperations.
        private const int MaxHandlingMilliseconds = 1000;

        public EventServiceBase(IScheduler scheduler, ILogger logger)
        {
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _producers = new Subject<TEvent>();
            _consumers = new Subject<TEvent>();
            // Published events are handed to the consumers one at a time on the service's scheduler.
            _disposable = new CompositeDisposable(
                _producers.ObserveOn(scheduler ?? throw new ArgumentNullException(nameof(scheduler)))
                    .DoWithTimerWarning(_consumers.OnNext, MaxHandlingMilliseconds, LogLongerRunningOperations)
                    .Subscribe(),
                _producers,
                _consumers);
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }

        public void Publish(TEvent e)
        {
            _ = e ?? throw new ArgumentNullException(nameof(e));

            Logger.Verbose("published {event}", e);
            // Returns once the event is queued through ObserveOn; consumer handlers run later on
            // the scheduler, not on the caller's thread.
            _producers.OnNext(e);
        }

        /// <summary>
        /// Explicit interface implementation, so callers subscribe through the IObservable view and
        /// are attached directly to the consumer subject.
        /// </summary>
        IDisposable IObservable<TEvent>.Subscribe(IObserver<TEvent> observer)
        {
            _ = observer ?? throw new ArgumentNullException(nameof(observer));
            return _consumers.Subscribe(observer) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.IDisposable Amazon.CloudDrive.Services.Events.EventServiceBase`1::System.IObservable<TEvent>.Subscribe(System.IObserver`1<TEvent>)' is null.");
        }

        private void LogLongerRunningOperations(TEvent e, long milliseconds)
        {
            // The time covers every consumer of the event, because _consumers.OnNext calls them
            // all in turn; for example, handlers taking 600 ms and 500 ms log 1100.
            Logger.Error("{eventType} took {ms} ms to execute", e.GetType().Name, milliseconds);
        }
    }
}
