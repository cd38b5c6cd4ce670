using System;
using System.Reactive.Concurrency;
using System.Threading;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.Events.Models;
using Serilog;
using Xunit;

namespace AmazonCloudDrive.Tests.Sync
{
    // The app's event bus, built as CommonModule builds it (EventLoopScheduler + logger), and a
    // typed handler subscribed to it as EventHandlerWorker subscribes the registered handlers.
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

        [Fact]
        public void PublishedEventReachesTheHandlerOfItsTypeOnly()
        {
            IEventService bus = new EventService(new EventLoopScheduler(), new LoggerConfiguration().CreateLogger());
            var handler = new AppUiReadyRecorder();
            handler.Subscribe(bus);

            bus.Publish(new ForceNetworkCheckEvent(new Uri("http://127.0.0.1/")));
            bus.Publish(new AppUiReadyEvent());

            Assert.True(handler.Received.Wait(TimeSpan.FromSeconds(5)));
            Assert.Equal(1, handler.Count);
        }

        [Fact]
        public void UnsubscribedHandlerNoLongerReceivesAndNullEventsAreRefused()
        {
            IEventService bus = new EventService(new EventLoopScheduler(), new LoggerConfiguration().CreateLogger());
            var handler = new AppUiReadyRecorder();
            handler.Subscribe(bus);
            handler.Unsubscribe();

            bus.Publish(new AppUiReadyEvent());

            Assert.False(handler.Received.Wait(TimeSpan.FromMilliseconds(200)));
            Assert.Throws<ArgumentNullException>(() => bus.Publish(null));
        }
    }
}
