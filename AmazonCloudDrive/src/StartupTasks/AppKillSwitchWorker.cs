/*
 * Polls three remote kill files: one for every install, one for this app version and one for this
 * version on this device. Any successful response shows a warning dialog, may open a link, and
 * then quits the app. Start runs one check and afterwards subscribes TimerTick to the shared
 * timer. Stop disposes that subscription. The _refreshing flag keeps timer ticks from starting a
 * new round while one is still running. Request failures are logged as warnings instead of being
 * thrown.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.CloudDrive.Workers;
using Newtonsoft.Json.Linq;
using Serilog;

namespace Amazon.CloudDrive.StartupTasks
{
    public class AppKillSwitchWorker : BaseSettingsWorker, IWorker
    {
        private readonly TickTockTimer _timer;
        private readonly IDialogService _dialog;
        private readonly IAppSettings _appSettings;
        private readonly IAppShutdown _appShutdown;
        private readonly ILocalization _localization;
        private readonly IBrowserLauncher _browser;

        /// <summary>
        /// Set by TimerTick before a refresh and cleared by that refresh's continuation.
        /// </summary>
        private bool _refreshing;
        /// <summary>
        /// Null until Start's continuation runs, which is why Stop disposes it conditionally.
        /// </summary>
        private IDisposable? _unsubscribeTimer;

        public AppKillSwitchWorker(HttpClient client,
            TickTockTimer timer,
            IAppInfo appInfo,
            IAppSettings appSettings,
            IAppShutdown appShutdown,
            IEnvironment env,
            ILocalization localization,
            IDialogService dialog,
            IBrowserLauncher browser,
            ILogger logger) : base(client, appInfo, env, logger)
        {
            if (client == null)
                throw new System.ArgumentNullException ("client", "[NullGuard] client is null.");
            if (timer == null)
                throw new System.ArgumentNullException ("timer", "[NullGuard] timer is null.");
            if (appInfo == null)
                throw new System.ArgumentNullException ("appInfo", "[NullGuard] appInfo is null.");
            if (appSettings == null)
                throw new System.ArgumentNullException ("appSettings", "[NullGuard] appSettings is null.");
            if (appShutdown == null)
                throw new System.ArgumentNullException ("appShutdown", "[NullGuard] appShutdown is null.");
            if (env == null)
                throw new System.ArgumentNullException ("env", "[NullGuard] env is null.");
            if (localization == null)
                throw new System.ArgumentNullException ("localization", "[NullGuard] localization is null.");
            if (dialog == null)
                throw new System.ArgumentNullException ("dialog", "[NullGuard] dialog is null.");
            if (browser == null)
                throw new System.ArgumentNullException ("browser", "[NullGuard] browser is null.");
            if (logger == null)
                throw new System.ArgumentNullException ("logger", "[NullGuard] logger is null.");
            _timer = timer;
            _appShutdown = appShutdown;
            _localization = localization;
            _appSettings = appSettings;
            _dialog = dialog;
            _browser = browser;
            _refreshing = false;
        }

        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.AppKillSwitch;

        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric =>
            HealthMetrics.WorkerRestartedTooManyTimes.AppKillSwitch;

        public Action<Exception>? UnhandledException { get; set; }

        public Task<bool> Start()
        {
            // ContinueWith runs whether the first refresh succeeded or faulted, so the timer is
            // scheduled in either case and Start still returns true.
            return RefreshFromCloud().ContinueWith(t =>
            {
                // The interval is passed as a delegate reading SettingsRefreshTimeInSeconds rather
                // than as a fixed value.
                _unsubscribeTimer = _timer.TickEvery(
                    () => TimeSpan.FromSeconds(_appSettings.SettingsRefreshTimeInSeconds),
                    TimerTick,
                    null,
                    DateTimeOffset.Now);
                return true;
            }) ?? throw new System.InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.StartupTasks.AppKillSwitchWorker::Start()' is null.");
        }

        public Task<bool> Stop()
        {
            _unsubscribeTimer?.Dispose();
            return Task.FromResult(true) ?? throw new System.InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.StartupTasks.AppKillSwitchWorker::Stop()' is null.");
        }

        private void TimerTick(DateTimeOffset tick)
        {
            // A tick that arrives while a refresh is in flight is dropped, not queued.
            if (_refreshing)
                return;

            _refreshing = true;
            // The continuation clears the flag whatever the outcome, so a faulted refresh does not
            // block later ticks.
            Task.Run(RefreshFromCloud).ContinueWith(t => _refreshing = false);
        }

        private Task RefreshFromCloud()
        {
            // All three requests start at once, and none waits on another.
            var allTask = CheckKillAll();
            var thisVersionTask = CheckKillThisVersion();
            var thisDeviceOnlyTask = CheckKillThisDeviceOnly();

            // WhenAll completes after every request finishes. Any failures arrive together in
            // task.Exception and are only logged, so the task returned here does not carry the
            // request failure.
            return Task.WhenAll(allTask, thisVersionTask, thisDeviceOnlyTask).ContinueWith(task =>
            {
                if (task.Exception != null)
                    Logger.Warning(task.Exception, "A request for a kill file failed.");
            });
        }

        /// <summary>
        /// A new instance is built on each access, so no caller can change a shared default.
        /// </summary>
        public static KillMessageSettings DefaultKillSettings => new KillMessageSettings
        {
            Message = Strings.clouddrive_desktop_kill_message,
            Information = Strings.clouddrive_desktop_kill_info
        };

        /// <summary>
        /// A non-success status, such as the file being absent, returns true and does nothing. Any
        /// success status leads to a dialog and a quit, even when the body is empty.
        /// </summary>
        public virtual async Task<bool> ProcessKillSettings(HttpResponseMessage response)
        {
            if (response == null)
                throw new System.ArgumentNullException ("response", "[NullGuard] response is null.");
            try
            {
                if (!response.IsSuccessStatusCode)
                    return true;

                var jsonObject = new JObject();
                // Null content or an unparseable body leaves an empty object, so the regional
                // lookup falls back on the defaults passed to it.
                if (response.Content != null) jsonObject = await response.Content.TryReadAsJsonObjectAsync().ConfigureAwait(false) ?? jsonObject;

                var allSettings = new KillSettings(jsonObject, _localization.CustomerRegion);
                var settings = allSettings.GetRegionalKillMessageSettings(DefaultKillSettings);
                var showMessageUiAction = _dialog.ShowWarning(settings.Message, settings.Information);
                // This blocks for at most KillMessageShowTimeInSeconds. For example, with 30 the
                // app moves on after 30 seconds even if the user has not responded.
                Task.WaitAny(showMessageUiAction, Task.Delay(TimeSpan.FromSeconds(_appSettings.KillMessageShowTimeInSeconds)));

                // The StartLink needs to be called from the UI thread, it is the effect of the ShowWarning Task!
                if (!string.IsNullOrEmpty(settings.Link) &&
                    showMessageUiAction.IsCompleted &&
                    showMessageUiAction.Result)
                    StartLink(settings.Link);

                // The app quits whether or not the user answered the dialog.
                KillApp();

                return true;
            }
            catch (Exception ex)
            {
                // An exception before KillApp skips the quit and is only logged.
                Logger.Warning(ex, "Error showing kill screen alert.");
            }

            return true;
        }

        private void StartLink(string link)
        {
            _browser.LaunchUrl(link);
        }

        private void KillApp()
        {
            _appShutdown.Quit();
        }

        public Task CheckKillAll()
        {
            const string url = "https://killswitch.example/kill/all.kill";

            // ProcessKillSettings is passed as the handler for the response.
            return MakeHttpRequest(url, ProcessKillSettings) ?? throw new System.InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task Amazon.CloudDrive.StartupTasks.AppKillSwitchWorker::CheckKillAll()' is null.");
        }

        public Task CheckKillThisVersion()
        {
            // The base-class helper fills the {0} placeholder so the file name is specific to this
            // app version.
            var url = GetAppVersionUrl("https://killswitch.example/kill/{0}.kill");

            return MakeHttpRequest(url, ProcessKillSettings) ?? throw new System.InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task Amazon.CloudDrive.StartupTasks.AppKillSwitchWorker::CheckKillThisVersion()' is null.");
        }

        public Task CheckKillThisDeviceOnly()
        {
            // The placeholder here is filled with both the version and the device serial number,
            // so it targets a single device.
            var url = GetAppVersionAndDeviceSerialNumber("https://killswitch.example/kill/{0}.kill");

            return MakeHttpRequest(url, ProcessKillSettings) ?? throw new System.InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task Amazon.CloudDrive.StartupTasks.AppKillSwitchWorker::CheckKillThisDeviceOnly()' is null.");
        }
    }
}
