/*
 * Connects three event streams (general cloud drive, transfer and performance events) to injected
 * handler collections, and disconnects them again. The constructor keeps the streams and
 * collections. Start walks five handler groups in a fixed order and passes each handler to the
 * Subscribe overload that matches its type. That overload gives the handler the matching stream.
 * Stop calls Unsubscribe on every handler in every group, conditional ones included. The worker
 * keeps no subscription state of its own; each handler holds whatever its Subscribe and
 * Unsubscribe calls create.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Workers;

using JetBrains.Annotations;

using Serilog;

namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// Worker that attaches every registered handler to its event stream on Start and detaches
    /// handlers on Stop.
    /// </summary>
    public class EventHandlerWorker : IWorker
    {
        /// <summary>
        /// Shared by plain and conditional cloud drive handlers: both Subscribe overloads for those
        /// types hand over this same stream.
        /// </summary>
        private readonly IObservable<ICloudDriveEvent> _events;
        private readonly IReadOnlyCollection<ICloudDriveEventHandler> _handlers;
        /// <summary>
        /// Shared by plain and conditional transfer handlers, just as the cloud drive stream is.
        /// </summary>
        private readonly IObservable<ITransferEvent> _transferEvents;
        private readonly IReadOnlyCollection<ITransferEventHandler> _transferHandlers;
        /// <summary>
        /// Only performance handlers receive this stream.
        /// </summary>
        private readonly IObservable<IPerformanceEvent> _performanceEvents;
        private readonly IReadOnlyCollection<IPerformanceEventHandler> _performanceHandlers;
        /// <summary>
        /// The two conditional collections are filtered by IsSatisfied at Start but not at Stop.
        /// </summary>
        private readonly IReadOnlyCollection<IConditionalTransferEventHandler> _conditionalTransferEventHandlers;
        private readonly IReadOnlyCollection<IConditionalCloudDriveEventHandler> _conditionalCloudDriveEventHandlers;

        public EventHandlerWorker(
            [NotNull] IObservable<ICloudDriveEvent> events,
            [NotNull, ItemNotNull] IReadOnlyCollection<ICloudDriveEventHandler> handlers,
            [NotNull] IObservable<ITransferEvent> transferEvents,
            [NotNull, ItemNotNull] IReadOnlyCollection<ITransferEventHandler> transferHandlers,
            [NotNull] IObservable<IPerformanceEvent> performanceEvents,
            [NotNull, ItemNotNull] IReadOnlyCollection<IPerformanceEventHandler> performanceHandlers,
            [NotNull, ItemNotNull] IReadOnlyCollection<IConditionalTransferEventHandler> conditionalTransferEventHandlers,
            [NotNull, ItemNotNull] IReadOnlyCollection<IConditionalCloudDriveEventHandler> conditionalCloudDriveEventHandlers)
        {
            // All eight dependencies are required; a missing stream or collection fails here
            // rather than at Start.
            if (events == null) throw new ArgumentNullException(nameof(events));
            if (handlers == null) throw new ArgumentNullException(nameof(handlers));
            if (transferEvents == null) throw new ArgumentNullException(nameof(transferEvents));
            if (transferHandlers == null) throw new ArgumentNullException(nameof(transferHandlers));
            if (performanceEvents == null) throw new ArgumentNullException(nameof(performanceEvents));
            if (performanceHandlers == null) throw new ArgumentNullException(nameof(performanceHandlers));
            if (conditionalTransferEventHandlers == null) throw new ArgumentNullException(nameof(conditionalTransferEventHandlers));
            if (conditionalCloudDriveEventHandlers == null) throw new ArgumentNullException(nameof(conditionalCloudDriveEventHandlers));

            _events = events;
            _handlers = handlers;
            _transferEvents = transferEvents;
            _transferHandlers = transferHandlers;
            _performanceEvents = performanceEvents;
            _performanceHandlers = performanceHandlers;
            _conditionalTransferEventHandlers = conditionalTransferEventHandlers;
            _conditionalCloudDriveEventHandlers = conditionalCloudDriveEventHandlers;
        }

        /// <summary>
        /// Both health metric properties return the EventService value, so crashes and restart
        /// limits for this worker are reported under that one name.
        /// </summary>
        public HealthMetrics.WorkerCrash WorkerCrashMetric
            => HealthMetrics.WorkerCrash.EventService;

        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric
            => HealthMetrics.WorkerRestartedTooManyTimes.EventService;

        public Action<Exception> UnhandledException { get; set; }

        /// <summary>
        /// Start runs synchronously and always reports success; a handler that throws while
        /// subscribing propagates out of Start.
        /// </summary>
        public Task<bool> Start()
        {
            // The static type of the loop variable picks the Subscribe overload at compile time.
            // For example, an item of _handlers goes to Subscribe(ICloudDriveEventHandler) and
            // receives _events. If a handler throws here, groups already processed stay attached
            // and later groups are never reached.
            foreach (var handler in _handlers)
            {
                Subscribe(handler);
            }

            foreach (var transferEventHandler in _transferHandlers)
            {
                Subscribe(transferEventHandler);
            }

            foreach (var performanceEventHandler in _performanceHandlers)
            {
                Subscribe(performanceEventHandler);
            }

            // Conditional handlers are attached only while IsSatisfied returns false; one already
            // satisfied at start is skipped entirely.
            foreach (var tranferHandler in _conditionalTransferEventHandlers)
            {
                // IsSatisfied is checked once per Start call. A handler that becomes satisfied
                // after Start is not detached by this worker until Stop runs.
                if (!tranferHandler.IsSatisfied())
                {
                    Subscribe(tranferHandler);
                }
            }

            foreach (var handler in _conditionalCloudDriveEventHandlers)
            {
                if (!handler.IsSatisfied())
                {
                    Subscribe(handler);
                }
            }

            // No work is awaited, so the returned task is already complete when Start returns.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Detaches handlers in the same group order used by Start and always reports success.
        /// </summary>
        public Task<bool> Stop()
        {
            // Stop does not check whether Start ran or which handlers it attached. Every handler's
            // Unsubscribe is reached, even for a handler that was never subscribed, such as a
            // conditional handler skipped at Start.
            foreach (var handler in _handlers)
            {
                handler.Unsubscribe();
            }

            foreach (var transferEventHandler in _transferHandlers)
            {
                transferEventHandler.Unsubscribe();
            }

            foreach (var performanceEventHandler in _performanceHandlers)
            {
                performanceEventHandler.Unsubscribe();
            }

            // Conditional handlers are unsubscribed unconditionally, with no IsSatisfied check,
            // unlike in Start.
            foreach (var tranferHandler in _conditionalTransferEventHandlers)
            {
                tranferHandler.Unsubscribe();
            }

            foreach (var handler in _conditionalCloudDriveEventHandlers)
            {
                handler.Unsubscribe();
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Each overload routes a handler to the stream matching its interface: cloud drive
        /// handlers get the general events, transfer handlers the transfer events, performance
        /// handlers the performance events.
        /// </summary>
        public void Subscribe([NotNull] ICloudDriveEventHandler handler)
        {
            // Start never passes null here because the collections are annotated ItemNotNull. This
            // guard matters for callers that attach a handler directly through this public method.
            if (handler == null) throw new ArgumentNullException(nameof(handler));

            handler.Subscribe(_events);
        }

        public void Subscribe([NotNull] IConditionalCloudDriveEventHandler handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));

            // The conditional cloud drive overload differs from the plain one only in parameter
            // type, so both receive identical events.
            handler.Subscribe(_events);
        }

        public void Subscribe([NotNull] ITransferEventHandler handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));

            handler.Subscribe(_transferEvents);
        }

        public void Subscribe([NotNull] IConditionalTransferEventHandler handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));

            // Conditional transfer handlers receive the full transfer stream. Any filtering by
            // condition is up to the handler.
            handler.Subscribe(_transferEvents);
        }

        public void Subscribe([NotNull] IPerformanceEventHandler handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));

            // Performance handlers get _performanceEvents, the only stream not shared with a
            // conditional group.
            handler.Subscribe(_performanceEvents);
        }
    }
}
