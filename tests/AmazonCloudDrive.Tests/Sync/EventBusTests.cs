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
        private sealed class AppUiReadyRecorder : CloudDriveEventHandler<AppUiReadyEvent>
        {
            public readonly ManualResetEventSlim Received = new ManualResetEventSlim();
            public int Count;

            public override void OnNext(AppUiReadyEvent value)
            {
                Interlocked.Increment(ref Count);
                Received.Set();
            }
        }

        private sealed class SyncStatusRecorder : TransferEventHandler<SyncStatusEvent>
        {
            public readonly ManualResetEventSlim Received = new ManualResetEventSlim();

            public override void OnNext(SyncStatusEvent value) => Received.Set();
        }

        private static ILogger Logger => new LoggerConfiguration().CreateLogger();

        private static EventHandlerWorker Worker(IEventService events, ITransferEventService transfers,
            ICloudDriveEventHandler handler, ITransferEventHandler transferHandler)
        {
            return new EventHandlerWorker(
                events, new[] { handler },
                transfers, new[] { transferHandler },
                new PerformanceEventService(new EventLoopScheduler(), Logger), Array.Empty<IPerformanceEventHandler>(),
                Array.Empty<IConditionalTransferEventHandler>(), Array.Empty<IConditionalCloudDriveEventHandler>());
        }

        [Fact]
        public void StartedWorkerHandsEachEventToTheHandlerOfItsTypeOnly()
        {
            IEventService events = new EventService(new EventLoopScheduler(), Logger);
            ITransferEventService transfers = new TransferEventService(new EventLoopScheduler(), Logger);
            var handler = new AppUiReadyRecorder();
            var transferHandler = new SyncStatusRecorder();
            Assert.True(Worker(events, transfers, handler, transferHandler).Start().Result);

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

            Assert.False(handler.Received.Wait(TimeSpan.FromMilliseconds(200)));
            Assert.Throws<ArgumentNullException>(() => events.Publish(null));
        }
    }
}
