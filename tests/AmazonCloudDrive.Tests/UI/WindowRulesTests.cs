/*
 * Checks four UI rules: the app's activation policy follows the windows opened and closed through
 * the event bus, a window queue shows its dialogs one at a time and skips entries removed while
 * waiting, onboarding is complete only at the latest version exactly, and the errored-items text
 * shows only while items are in error. Where an event loop or a task does the work, the tests poll
 * with WaitUntil rather than assert at once. The class joins the AppState collection, which turns
 * parallel runs off, because it changes the shared application's activation policy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.OnboardingWindow;
using AppKit;
using Serilog;
using Xunit;

namespace AmazonCloudDrive.Tests.UI
{
    [Collection(AppStateCollection.Name)]
    public class WindowRulesTests
    {
        /// <summary>
        /// A window service that records the dialogs it shows and keeps each open until released.
        /// </summary>
        private sealed class DialogRecorder : IAsyncWindowService<string>
        {
            /// <summary>
            /// Appended under a lock on the list itself, because ShowDialog may run on a thread
            /// other than the test's while the test polls Count.
            /// </summary>
            public readonly List<string> Shown = new List<string>();
            /// <summary>
            /// Starts with zero permits, so each ShowDialog stays pending until the test calls
            /// Release; one Release frees one open dialog, which is how the test moves the queue
            /// on.
            /// </summary>
            public readonly SemaphoreSlim Release = new SemaphoreSlim(0);

            public async Task ShowDialog(string param)
            {
                lock (Shown) Shown.Add(param);
                await Release.WaitAsync();
            }

            /// <summary>
            /// Only ShowDialog is used by these tests; the other members do nothing, return false
            /// or throw NotSupportedException, so an unexpected call fails the test.
            /// </summary>
            public void Show(string param) => throw new NotSupportedException();
            public void Close() { }
            public bool IsOpen => false;
            public Task<DialogResult> ShowModalDialog(Func<IDialogService, Task<DialogResult>> action) => throw new NotSupportedException();
            public Task<bool> ShowModalDialog(Func<IDialogService, Task<bool>> action) => throw new NotSupportedException();
            public IReadOnlyCollection<string> ShowModalDialog(Func<IDialogService, IReadOnlyCollection<string>> action) => throw new NotSupportedException();
        }

        /// <summary>
        /// Polls every 10 ms for up to five seconds, then asserts the condition once more, so a
        /// state that never arrives fails the test instead of hanging it.
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(10);
            }

            Assert.True(condition());
        }

        [Fact]
        public void DockIconStaysWhileAnyWindowIsOpenAndGoesWithTheLast()
        {
            // A real event service on its own EventLoopScheduler, so events are handled on that
            // loop's thread and their effects must be polled for.
            IEventService bus = new EventService(new EventLoopScheduler(), new LoggerConfiguration().CreateLogger());
            // With an empty service list, the windows here exist only as the ids carried by the
            // published events.
            using var manager = new WindowManager(Array.Empty<IWindowServiceBase>(), bus);
            var app = NSApplication.SharedApplication;

            // Two distinct ids open: the policy must become Regular, which shows the dock icon.
            bus.Publish(new WindowOpenEvent(1));
            bus.Publish(new WindowOpenEvent(2));
            WaitUntil(() => manager.IsAnyWindowOpen && app.ActivationPolicy == NSApplicationActivationPolicy.Regular);

            // Closing id 1 leaves id 2 open, and an open event with a null id is sent too; a fixed
            // 100 ms sleep lets the bus handle both, since no poll can wait for a state that must
            // stay the same.
            bus.Publish(new WindowCloseEvent(1));
            bus.Publish(new WindowOpenEvent(null));
            Thread.Sleep(100);
            Assert.True(manager.IsAnyWindowOpen);
            Assert.Equal(NSApplicationActivationPolicy.Regular, app.ActivationPolicy);

            // Closing the last tracked id must turn IsAnyWindowOpen off and drop the policy to
            // Accessory, which hides the dock icon.
            bus.Publish(new WindowCloseEvent(2));
            WaitUntil(() => !manager.IsAnyWindowOpen && app.ActivationPolicy == NSApplicationActivationPolicy.Accessory);
        }

        [Fact]
        public async Task QueuedDialogsShowOneAtATimeInOrderAndRemovedOnesAreSkipped()
        {
            var service = new DialogRecorder();
            var queue = new WindowQueue<string>(service);

            // Three dialogs are queued at once, but only "card" reaches the service, because its
            // ShowDialog stays pending until released.
            var first = queue.ShowNext("card");
            var second = queue.ShowNext("disk");
            var third = queue.ShowNext("phone");
            WaitUntil(() => service.Shown.Count == 1);
            Assert.Equal("card", queue.Current);

            // "disk" is removed while "card" is still open, so releasing "card" moves the queue
            // straight to "phone" and the service never sees "disk".
            queue.RemoveFirst(name => name == "disk");
            service.Release.Release();
            WaitUntil(() => service.Shown.Count == 2);
            Assert.Equal(new[] { "card", "phone" }, service.Shown);

            service.Release.Release();
            // The task of the removed entry must complete as well, or WhenAll would time out after
            // five seconds.
            await Task.WhenAll(first, second, third).WaitAsync(TimeSpan.FromSeconds(5));
        }

        [Fact]
        public void OnboardingIsCompleteOnlyAtTheLatestVersionAndSyncNeedsAFolder()
        {
            var settings = Fake<ICustomerSettings>.Create();
            IOnboardingInfo info = new OnboardingInfo(() => settings, () => null);

            // Versions one below, equal to and one above LatestOnboardingVersion give false, true,
            // false: completion needs an exact match, not "at least the latest".
            Fake<ICustomerSettings>.Of(settings).Values["OnboardingVersion"] = OnboardingInfo.LatestOnboardingVersion - 1;
            Assert.False(info.IsOnboardingComplete);
            Fake<ICustomerSettings>.Of(settings).Values["OnboardingVersion"] = OnboardingInfo.LatestOnboardingVersion;
            Assert.True(info.IsOnboardingComplete);
            Fake<ICustomerSettings>.Of(settings).Values["OnboardingVersion"] = OnboardingInfo.LatestOnboardingVersion + 1;
            Assert.False(info.IsOnboardingComplete);

            // The second delegate returns null, and with it sync counts as not configured.
            Assert.False(info.IsSyncConfigured);
        }

        [Fact]
        public void ErroredTextIsShownOnlyWhileItemsAreInError()
        {
            // The text is set before any count, so the flag shows that a text alone is not enough.
            var model = new TransferMessageViewModel { ErroredItemsString = "2 failed" };
            var changed = new List<string>();
            ((INotifyPropertyChanged)model).PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            Assert.False(model.ShowErroredItemsString);
            // Setting the count to 2 must both turn the flag on and raise PropertyChanged for the
            // derived ShowErroredItemsString, or bound views would keep the old value.
            model.ErroredItemCount = 2;
            Assert.True(model.ShowErroredItemsString);
            Assert.Contains(nameof(TransferMessageViewModel.ShowErroredItemsString), changed);

            // Clearing the text hides it while the count is still 2, so both a count and a text
            // are needed.
            model.ErroredItemsString = null;
            Assert.False(model.ShowErroredItemsString);
        }
    }
}

namespace AmazonCloudDrive.Tests.UI
{
    /// <summary>
    /// The classes that point App's statics (container, locator) at containers of their own, set
    /// HOME or open windows: they run alone, after the parallel ones.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class AppStateCollection
    {
        /// <summary>
        /// The name the Collection attributes use to put a class into this non-parallel group.
        /// </summary>
        public const string Name = "AppState";
    }
}
