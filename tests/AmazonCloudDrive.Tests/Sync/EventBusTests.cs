/*
 * Checks how an EventHandlerWorker wires recording handlers to an EventService and a
 * TransferEventService. Start subscribes each handler to its bus and Stop detaches them, and the
 * tests publish between those calls. Each bus delivers on its own scheduler thread rather than on
 * the publishing thread, so handlers count with Interlocked and signal events. The tests wait on
 * those signals with timeouts instead of reading counts straight after Publish.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Serilog;
using Xunit;

namespace AmazonCloudDrive.Tests.Sync
{
    // The app's buses, built as CommonModule builds them (an EventLoopScheduler and a logger each),
    // and the EventHandlerWorker that the startup runs to subscribe the registered handlers.
    public class EventBusTests
    {
        /// <summary>
        /// Counts AppUiReadyEvents and signals on the first, so a test can wait for delivery and
        /// then check that nothing else reached it.
        /// </summary>
        private sealed class AppUiReadyRecorder : CloudDriveEventHandler<AppUiReadyEvent>
        {
            public readonly ManualResetEventSlim Received = new ManualResetEventSlim();
            public int Count;

            public override void OnNext(AppUiReadyEvent value)
            {
                // Interlocked because OnNext runs on the bus's scheduler thread while the test
                // reads Count from its own.
                Interlocked.Increment(ref Count);
                Received.Set();
            }
        }

        /// <summary>
        /// Signals when a SyncStatusEvent arrives on the transfer bus.
        /// </summary>
        private sealed class SyncStatusRecorder : TransferEventHandler<SyncStatusEvent>
        {
            public readonly ManualResetEventSlim Received = new ManualResetEventSlim();

            public override void OnNext(SyncStatusEvent value) => Received.Set();
        }

        // A conditional handler whose condition the test sets; it counts what reaches it.
        private sealed class ConditionalRecorder : IConditionalCloudDriveEventHandler
        {
            private IDisposable _subscription;
            public bool Satisfied;
            public int Count;

            /// <summary>
            /// The worker consults this when deciding whether to subscribe the handler.
            /// </summary>
            public bool IsSatisfied() => Satisfied;

            public void Subscribe(IObservable<ICloudDriveEvent> provider) =>
                _subscription = provider.Subscribe(_ => Interlocked.Increment(ref Count));

            /// <summary>
            /// Null-conditional, so detaching a handler that was never subscribed does nothing.
            /// </summary>
            public void Unsubscribe() => _subscription?.Dispose();

            public void Dispose() => Unsubscribe();
        }

        /// <summary>
        /// A fresh logger with the default configuration and no sinks, so logging goes nowhere.
        /// </summary>
        private static ILogger Logger => new LoggerConfiguration().CreateLogger();

        /// <summary>
        /// One ordinary handler per bus, no performance handlers and no conditional transfer
        /// handlers; only the conditional cloud handlers vary by test.
        /// </summary>
        private static EventHandlerWorker Worker(IEventService events, ITransferEventService transfers,
            ICloudDriveEventHandler handler, ITransferEventHandler transferHandler,
            params IConditionalCloudDriveEventHandler[] conditionalHandlers)
        {
            return new EventHandlerWorker(
                events, new[] { handler },
                transfers, new[] { transferHandler },
                new PerformanceEventService(new EventLoopScheduler(), Logger), Array.Empty<IPerformanceEventHandler>(),
                Array.Empty<IConditionalTransferEventHandler>(), conditionalHandlers);
        }

        [Fact]
        public void StartedWorkerHandsEachEventToTheHandlerOfItsTypeOnly()
        {
            IEventService events = new EventService(new EventLoopScheduler(), Logger);
            ITransferEventService transfers = new TransferEventService(new EventLoopScheduler(), Logger);
            var handler = new AppUiReadyRecorder();
            var transferHandler = new SyncStatusRecorder();
            // Start returns a task of bool; Result blocks until the worker reports whether it
            // started.
            Assert.True(Worker(events, transfers, handler, transferHandler).Start().Result);

            // Published on the same bus just before the AppUiReady event, so it is delivered
            // first; Count being 1 at the end shows the AppUiReady handler did not take it.
            events.Publish(new ForceNetworkCheckEvent(new Uri("http://127.0.0.1/")));
            events.Publish(new AppUiReadyEvent());
            transfers.Publish(new SyncStatusEvent());

            Assert.True(handler.Received.Wait(TimeSpan.FromSeconds(5)));
            Assert.True(transferHandler.Received.Wait(TimeSpan.FromSeconds(5)));
            Assert.Equal(1, handler.Count);
        }

        [Fact]
        public void StoppedWorkerDetachesHandlersAndNullEventsAreRefused()
        {
            IEventService events = new EventService(new EventLoopScheduler(), Logger);
            var handler = new AppUiReadyRecorder();
            var worker = Worker(events, new TransferEventService(new EventLoopScheduler(), Logger), handler, new SyncStatusRecorder());
            worker.Start().Wait();
            worker.Stop().Wait();

            events.Publish(new AppUiReadyEvent());

            // 200 ms without a signal is taken to mean the detached handler got nothing.
            Assert.False(handler.Received.Wait(TimeSpan.FromMilliseconds(200)));
            // Publish refuses a null event with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => events.Publish(null));
        }
    
        [Fact]
        public void OnlyUnsatisfiedConditionalHandlersAreSubscribedAndStopDetachesThem()
        {
            IEventService events = new EventService(new EventLoopScheduler(), Logger);
            var pending = new ConditionalRecorder();
            var satisfied = new ConditionalRecorder { Satisfied = true };
            var worker = Worker(events, new TransferEventService(new EventLoopScheduler(), Logger), new AppUiReadyRecorder(), new SyncStatusRecorder(), pending, satisfied);
            worker.Start().Wait();
            // Subscribed last, so it sees each event after the worker's handlers did.
            var seen = new CountdownEvent(2);
            using var probe = events.Subscribe(_ => seen.Signal());

            events.Publish(new AppUiReadyEvent());
            // A count of one means the first event has reached the probe, which the next line's
            // Stop must come after.
            Assert.True(SpinWait.SpinUntil(() => seen.CurrentCount == 1, TimeSpan.FromSeconds(5)));
            worker.Stop().Wait();
            // Published after Stop, so only the probe should still receive it.
            events.Publish(new AppUiReadyEvent());

            Assert.True(seen.Wait(TimeSpan.FromSeconds(5)));
            // The pending handler saw only the first event, and the satisfied one was never
            // subscribed.
            Assert.Equal(1, pending.Count);
            Assert.Equal(0, satisfied.Count);
        }
    }
}
