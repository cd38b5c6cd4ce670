using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Workers;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using AmazonCloudDrive.Tests.Cloud;
using AppKit;
using Xunit;

namespace AmazonCloudDrive.Tests.UI
{
    /// <summary>
    /// The app's own container (AppContainer, signed in against the local server) with its event
    /// handlers started as the start does, and the macOS stand-in's main thread running its loop
    /// (NSApplication.Run), on which the tests work the windows' controls as a user does.
    /// </summary>
    public static class AppUi
    {
        private static readonly Lazy<bool> MainLoop = new Lazy<bool>(() =>
        {
            // What NSApplication.Init does for the app when it is the entry assembly: libSystem is this machine's libc.
            try
            {
                NativeLibrary.SetDllImportResolver(typeof(App).Assembly, (name, _, _) => name.EndsWith("libSystem.dylib") ? NativeLibrary.Load("libc.so.6") : IntPtr.Zero);
            }
            catch (InvalidOperationException)
            {
            }

            using var started = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                NSApplication.Init();
                NSApplication.SharedApplication.BeginInvokeOnMainThread(started.Set);
                // The loop outlives the app's container: work that later test classes post from
                // containers of their own, disposed under it, fails here without ending the run.
                while (true)
                {
                    try
                    {
                        NSApplication.SharedApplication.Run();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("main thread: " + e);
                    }
                }
            }) { IsBackground = true, Name = "main" };
            thread.Start();
            return started.Wait(TimeSpan.FromSeconds(10));
        });


        public static async Task StartAsync(LocalServerFixture server)
        {
            await AppContainer.SignInAsync(server);
            Assert.True(MainLoop.Value);
            await StartWorkerAsync<EventHandlerWorker>();
        }

        /// <summary>Starts one of the app's workers, as the start does, unless it runs (a test before may have signed out, which stops them).</summary>
        public static async Task StartWorkerAsync<TWorker>() where TWorker : class, IWorker
        {
            var workers = Resolve<IWorkersStateMachine>();
            if (!workers.WorkerStates.ToList().Any(s => s.Worker is TWorker && s.State.HasFlag(AggregatedWorkerState.Running)))
            {
                Assert.True(await workers.AddAndStart<TWorker>());
            }
        }

        public static T Resolve<T>() => AppContainer.Resolve<T>();

        /// <summary>Runs the action on the main thread, as the user's click runs there, and waits for it.</summary>
        public static void OnMain(Action action) => OnMain(() => { action(); return true; });

        /// <summary>
        /// Posts the action to the main thread without waiting for it: a click that opens an alert
        /// or a panel returns only once the user has answered it (User.Answer).
        /// </summary>
        public static void Later(Action action) => NSApplication.SharedApplication.BeginInvokeOnMainThread(action);

        public static T OnMain<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.WaitAsync(TimeSpan.FromSeconds(10)).GetAwaiter().GetResult();
        }

        public static void WaitUntil(Func<bool> condition, int seconds = 30)
        {
            // Asked once a round and not again at the end: a condition may act (a click once enabled).
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            var met = condition();
            while (!met && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(10);
                met = condition();
            }

            Assert.True(met);
        }

        /// <summary>
        /// Watches the backup scanner from now on: the check says whether a forced scan of the
        /// schedule has been taken from its queue and has ended (a forced scan resumes its schedule).
        /// </summary>
        public static IDisposable WatchForcedScan(string scheduleId, out Func<bool> ran)
        {
            var events = Resolve<Amazon.CloudDrive.Services.IEventService>();
            var (gate, scans, takenAt) = (new object(), 0, -1);
            var taken = events.OfType<ScheduleBackupRequestQueueEvent>().Subscribe(e => { lock (gate) { if (e.ScanRequest.Record.ScheduleId == scheduleId && e.ScanRequest.ForceScan && e.ScanRequest.ScanRequestState == ScanRequestState.Dequeued) takenAt = scans; } });
            var ended = events.OfType<ScheduleStoppedEvent>().Subscribe(_ => { lock (gate) { scans++; } });
            ran = () => { lock (gate) { return takenAt >= 0 && scans > takenAt; } };
            return new CompositeDisposable(taken, ended);
        }

        /// <summary>The view of the drive window service's own window, once shown (windows of other jobs' containers may still be listed).</summary>
        public static DriveMainView DriveWindow()
        {
            var controller = typeof(WindowServiceCore<DriveWindowViewModel>).GetField("WindowController", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            DriveMainView view = null;
            WaitUntil(() => (view = ((controller.GetValue(Resolve<IDriveWindowService>()) as NSWindowController)?.Window?.ContentViewController as DriveMainViewController)?.View) != null);
            return view;
        }

        public static IEnumerable<NSView> Descendants(NSView view) => view.Subviews.SelectMany(v => Descendants(v).Prepend(v));

        /// <summary>The content view of the last window open that shows one of the type, once one is.</summary>
        public static TView Opened<TView>() where TView : NSView
        {
            TView Last() => NSApplication.SharedApplication.Windows.Select(w => w.ContentView).OfType<TView>().LastOrDefault();
            WaitUntil(() => Last() != null);
            return Last();
        }
    }
}
