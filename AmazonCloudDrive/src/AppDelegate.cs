/*
 * Acts as the application delegate and drives the app's lifecycle. At launch it parses the command
 * line, then may print the version and exit, wait for a running installer, and apply the
 * crash-frequency guard before App.Init. After that it corrects the startup source from the
 * launching Apple event, registers handlers and metrics, and finally runs StartupTaskManager.
 * Later reopen requests are ignored until StartupTaskManager.HasRun. After that, each reopen
 * builds a fresh StartupContext and hands it to ExternalStartupTaskManager. Termination is allowed
 * only while App.ShuttingDown or for a quit Apple event. URL Apple events registered at launch are
 * passed to IUrlRouter.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using AppKit;
using Autofac;
using Foundation;
using Splat;
using Amazon.CloudDrive.StartupTasks;
using JetBrains.Annotations;
using Amazon.CloudDrive.Infrastructure.Url;
using NullGuard;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive
{
    public class AppDelegate : NSApplicationDelegate
    {
        /// <summary>
        /// Four-character code used as the keyword of the URL event's direct parameter in
        /// HandleGetURLEvent.
        /// </summary>
        const string KeyDirectObject = "----";
        /// <summary>
        /// Packs the four characters big-endian, first character in the top byte; '-' is 0x2D, so
        /// the result is 0x2D2D2D2D.
        /// </summary>
        static readonly uint Keyword = (uint) KeyDirectObject[0] << 24 | (uint) KeyDirectObject[1] << 16 | (uint) KeyDirectObject[2] << 8 | KeyDirectObject[3];

        #region Overrides
        public override void DidFinishLaunching(NSNotification notification)
        {
            if (notification == null) throw new ArgumentNullException(nameof(notification));
            // The parsed context is mutated further down (StartupSource), so later logs, metrics
            // and startup tasks may see a different source than the command line gave.
            StartupContext arguments = StartupContext.Parse(NSProcessInfo.ProcessInfo.Arguments);

            // This must be done very early (in the flow) - before app is initialized.
            if (arguments.ShowVersion)
            {
                var appinfo = new Infrastructure.AppInfo();
                Console.WriteLine(appinfo.Version);
                // Exits before App.Init, so a version query records no metrics and registers
                // nothing.
                Environment.Exit(0);
            }

            // Skipped when the installer itself launched the app; otherwise this instance would
            // wait and then kill itself while that installer was still running.
            if (arguments.StartupSource != AppStartupFlags.Installed && arguments.StartupSource != AppStartupFlags.Updated)
            {
                KillThisInstanceIfUpdaterIsRunning();
            }

            //Deleting this counter as maintenance only when we are launching the app fresh from a user double-click launch. 
            //Else, other launch methods offer a chance to see a previous crash where the counter is still needed.
            if (arguments.StartupSource != AppStartupFlags.AutoStart && arguments.StartupSource != AppStartupFlags.Restart)
            {
                App.DeleteCrashFrequencyCounter();
            }

            // deliberately not crashing here
            App.KillThisInstanceIfCrashedTooFrequently(OnCrashingTooFrequently);

            // initialize app
            App.Init(arguments);

            // When launched by an open-application event whose "prdt" parameter holds the "lgit"
            // enum code, the source becomes AutoStart. This runs after the crash-counter decision,
            // which therefore used the command-line source.
            var appleEvent = NSAppleEventManager.SharedAppleEventManager.CurrentAppleEvent;
            if (appleEvent?.EventID == AEEventID.OpenApplication)
            {
                App.Logger.Information(appleEvent.Description);
                var descriptor = appleEvent.ParamDescriptorForKeyword(StringExtensions.GetAppleEventEnumCodeValue("prdt"));
                if (descriptor?.EnumCodeValue() == StringExtensions.GetAppleEventEnumCodeValue("lgit"))
                {
                    arguments.StartupSource = AppStartupFlags.AutoStart;
                }
            }
            // The array is wrapped in object[] so it binds to {args} as one value rather than
            // being spread as the params list.
            App.Logger.Information("commandline {args}", new object[] { NSProcessInfo.ProcessInfo.Arguments });
            App.Logger.Information("startup source: {source}", arguments.StartupSource);

            App.RegisterActionsForPowerStateChanges();
            App.RegisterApplicationRecoveryAndRestart();
            App.PrepareNativeCrashLogsForUpload();

            PrepareForStartupTasks();

            // The selector string must match the Export attribute on HandleGetURLEvent, or the
            // event reaches no method.
            NSAppleEventManager.SharedAppleEventManager.SetEventHandler(this, new ObjCRuntime.Selector("handleGetURLEvent:withReplyEvent:"),
                            AEEventClass.Internet, AEEventID.GetUrl);

            App.AddHealthMetric(HealthMetrics.App.Launched, 1);
            // Boolean environment facts are recorded as 1 or 0.
            App.AddHealthMetric(HealthMetrics.DesktopEnvironment.Is64BitProcess, Environment.Is64BitProcess ? 1 : 0);
            App.AddHealthMetric(HealthMetrics.DesktopEnvironment.Is64BitOperatingSystem, Environment.Is64BitOperatingSystem ? 1 : 0);

            App.AddBusinessMetric(BusinessMetrics.AppLaunched, 1);
            App.AddSessionStartBusinessMetric(arguments);

            // set services provider for context menus and start initialization of app
            NSApplication.SharedApplication.ServicesProvider = Locator.Current.GetService<AddBackupFromMacContextMenu>();

            // Runs last, after every handler and metric is registered; its HasRun flag gates
            // ApplicationShouldHandleReopen.
            StartupTaskManager.Run(arguments);
        }

        public override bool ApplicationShouldHandleReopen([AllowNull] NSApplication sender, bool hasVisibleWindows)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));

            // Returning false makes AppKit do nothing for the reopen, so clicks before startup
            // finishes start no external tasks.
            if (!StartupTaskManager.HasRun)
            {
                return false;
            }

            // Starts from an empty argument list, so only Reopen and the source chosen below
            // differ from defaults.
            var arguments = StartupContext.Parse(new string[] { });
            arguments.Reopen = true;

            // Determine application startup source
            var descriptor = NSAppleEventManager.SharedAppleEventManager.CurrentAppleEvent;
            // A "disp" parameter at the top of the event gives TrayActive. One nested inside
            // "prdt" gives TrayInactive. Neither, or no current event, gives None.
            NSAppleEventDescriptor foundEvent = descriptor?.ParamDescriptorForKeyword(StringExtensions.GetAppleEventEnumCodeValue("disp"));
            if (foundEvent != null)
            {
                arguments.StartupSource = AppStartupFlags.TrayActive;
            }
            else
            {
                var prdtdescriptor = descriptor?.ParamDescriptorForKeyword(StringExtensions.GetAppleEventEnumCodeValue("prdt"));
                foundEvent = prdtdescriptor?.ParamDescriptorForKeyword(StringExtensions.GetAppleEventEnumCodeValue("disp"));
                if (foundEvent != null)
                {
                    arguments.StartupSource = AppStartupFlags.TrayInactive;
                }
                else
                {
                    arguments.StartupSource = AppStartupFlags.None;
                }
            }

            App.BootstrapStartup(arguments);
            App.Logger.Information("ApplicationShouldHandleReopen startup source: {source}", arguments.StartupSource);
            // The task is not awaited, so the reopen is acknowledged immediately while external
            // startup tasks run on a pool thread.
            Task.Run(() => ExternalStartupTaskManager.Run(arguments));
            return true;
        }

        public override bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            return false; // By returning false, we retain our tray icon even if all of settings windows are closed
        }

        public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            NSAppleEventDescriptor ev = NSAppleEventManager.SharedAppleEventManager.CurrentAppleEvent;
            // Only a quit Apple event, or App.ShuttingDown already set, lets the app terminate;
            // every other request is cancelled.
            var sessionStopRequest = ev?.EventID == AEEventID.QuitApplication;
            if (App.ShuttingDown || sessionStopRequest)
            {
                return NSApplicationTerminateReply.Now;
            }
            return NSApplicationTerminateReply.Cancel;
        }

        public override void WillTerminate(NSNotification notification)
        {
            if (notification == null) throw new ArgumentNullException(nameof(notification));
            // Records session stop and clears delivered notifications before recovery registration
            // is removed.
            App.AddBusinessMetric(BusinessMetrics.SessionStop, 1);
            NSUserNotificationCenter.DefaultUserNotificationCenter.RemoveAllDeliveredNotifications();
            App.UnregisterApplicationRecoveryAndRestart();
        }
        #endregion

        #region Imports
        [Export("handleGetURLEvent:withReplyEvent:")]
        void HandleGetURLEvent(NSAppleEventDescriptor descriptor, NSAppleEventDescriptor replyEvent)
        {
            // Reads the direct parameter as the URL string. If no IUrlRouter is registered, the ?.
            // skips routing and nothing is logged.
            var url = descriptor.ParamDescriptorForKeyword(Keyword).StringValue;
            Locator.Current.GetService<IUrlRouter>()?.Route(url).ContinueWith(t => {
                // The continuation runs only on fault, so successful routes produce no log entry.
                if (t.Exception != null)
                    App.Logger.Error(t.Exception, "Url router failed to execute '" + url + "'");
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
        #endregion

        #region Startup Tasks
        private void PrepareForStartupTasks()
        {
            NSUserDefaults.StandardUserDefaults.SetBool(false, "NSConstraintBasedLayoutVisualizeMutuallyExclusiveConstraints");           
            NSApplication.SharedApplication.DisableRelaunchOnLogin();
            // Accessory policy keeps the app out of the Dock and app switcher, matching the
            // tray-only behaviour kept by ApplicationShouldTerminateAfterLastWindowClosed.
            NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Accessory;
        }
        #endregion

        #region - crash prevention -        
        /// <summary>
        /// Runs synchronously inside App.KillThisInstanceIfCrashedTooFrequently; Wait blocks the
        /// launching thread until the dialog closes.
        /// </summary>
        void OnCrashingTooFrequently()
        {
            
            var dialogService = new Services.DialogService();

            // we don't have a window to display the message, so just wait until the user clicks on ok 
            dialogService.ShowWarning(Resources.Strings.clouddrive_desktop_crashfrequency_kill_title, Resources.Strings.clouddrive_desktop_crashfrequency_kill_message).Wait();

            // unregister so that macos doesn't keep restarting us until the user opens us from Finder
            App.UnregisterApplicationRecoveryAndRestart();
        }

        void KillThisInstanceIfUpdaterIsRunning()
        {
            const int interval = 100;
            const int maxWait = 5_000;

            // 5000 / 100 = 50 polls, so the wait lasts at most about 5 seconds plus lookup time,
            // blocking launch on this thread.
            var n = maxWait / interval;
            for (var i = 0; i < n; i++)
            {
                // Matches by the installer's bundle identifier; any running instance counts.
                var updaterRunning = NSRunningApplication.GetRunningApplications("com.amazon.clouddrive.mac.installer").Length > 0;
                if (!updaterRunning)
                {
                    return; // updater has exited
                }

                System.Threading.Thread.Sleep(interval);
            }
            Console.WriteLine("Terminating Amazon Photos because the installer is running");
            // Reached only if the installer was still running on every one of the 50 polls; the
            // process ends without any shutdown steps.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
        #endregion
    }
}
