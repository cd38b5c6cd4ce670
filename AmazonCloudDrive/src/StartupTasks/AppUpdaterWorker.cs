/*
 * Periodically checks for an app update and either installs it, announces it, or reports that it
 * is incompatible. Start runs one silent check, then schedules repeated checks that notify. Each
 * check asks the compatibility checker for a reason, fetches four candidate update files at once,
 * picks one by that reason, and then passes it to TryPerformUpdate. A compatible update is
 * installed through the update service, possibly after an announcement and delay. An incompatible
 * one is only published as an event.
 */
using Amazon.CloudDrive.Diagnostics;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Events;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.StartupTasks
{
    public class AppUpdaterWorker : BaseSettingsWorker, IWorker
    {
        private readonly TickTockTimer _timer;
        private readonly IAppSettings _appSettings;
        private readonly ILocalization _localization;
        private readonly IEventService _eventService;
        private readonly IAppUpdateService _appUpdateService;
        private readonly ICompatibilityChecker _compatibilityChecker;
        private readonly ITokenProvider _tokenProvider;
        /// <summary>
        /// Set while a timer-driven check is running, so a later tick skips rather than starting a
        /// second overlapping check.
        /// </summary>
        private bool _refreshing;
        /// <summary>
        /// Subscription returned by the timer; it stays null until Start's first check finishes,
        /// hence the null-conditional dispose in Stop.
        /// </summary>
        private IDisposable _unsubscribeTimer;

        public AppUpdaterWorker(HttpClient client, TickTockTimer timer, IAppInfo appInfo, IAppSettings appSettings, 
            IEnvironment env, ILogger logger, ILocalization localization, IEventService eventService, 
            IAppUpdateService appUpdateService, ICompatibilityChecker compatibilityChecker, ITokenProvider tokenProvider) : base(client, appInfo, env, logger)
        {
            Guard.NotNull(client, nameof(client));
            Guard.NotNull(timer, nameof(timer));
            Guard.NotNull(appInfo, nameof(appInfo));
            Guard.NotNull(appSettings, nameof(appSettings));
            Guard.NotNull(env, nameof(env));
            Guard.NotNull(logger, nameof(logger));
            Guard.NotNull(localization, nameof(localization));
            Guard.NotNull(eventService, nameof(eventService));
            Guard.NotNull(appUpdateService, nameof(appUpdateService));
            Guard.NotNull(compatibilityChecker, nameof(compatibilityChecker));
            Guard.NotNull(tokenProvider, nameof(tokenProvider));

            _timer = timer;
            _appSettings = appSettings;
            _localization = localization;
            _eventService = eventService;
            _appUpdateService = appUpdateService;
            _compatibilityChecker = compatibilityChecker;
            _tokenProvider = tokenProvider;
            _refreshing = false;
        }

        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.AppUpdater;

        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => 
            HealthMetrics.WorkerRestartedTooManyTimes.AppUpdater;

        public Action<Exception> UnhandledException { get; set; }

        public Task<bool> Start()
        {
            // The first check passes notify as false, so it never publishes an availability event
            // or waits before installing.
            return CheckForUpdate()
                .ContinueWith(t =>
                {
                    // The continuation runs whether the first check succeeded or faulted, so the
                    // timer is always scheduled. The interval is read through a lambda, so a
                    // changed refresh setting applies to later ticks.
                    _unsubscribeTimer = _timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.SettingsRefreshTimeInSeconds), TimerTick, lastRefreshed: DateTimeOffset.Now); 
                    return true;
                });
        }

        public Task<bool> Stop()
        {
            _unsubscribeTimer?.Dispose();
            return Task.FromResult(true);
        }

        private void TimerTick(DateTimeOffset tick)
        {
            // A tick arriving mid-check is dropped; the next tick tries again.
            if (_refreshing) return;
            _refreshing = true;

            // The flag is cleared in a continuation, which runs on success or fault, so one
            // failing check does not block all later ticks.
            Task.Run(CheckForUpdateAndNotify)
                .ContinueWith(t => _refreshing = false);
        }

        [CanBeNull]
        public async Task<S3UpdateSettings> GetS3UpdateSettings(IncompatibilityReason incompatibilityReason)
        {
            // Load updates
            S3UpdateSettings updateVersionSettings = null,
                updateOSAndVersionSettings = null,
                updateOSVersionAndVersionSettings = null,
                updateVersionandDsnSettings = null;

            // All four fetches run concurrently. Each continuation reads t.Result, so a faulted
            // fetch rethrows there and faults the whole WhenAll.
            await Task.WhenAll(
                GetAppVersionS3UpdateIfExists()
                    .ContinueWith(t => updateVersionSettings = t.Result),
                GetAppVersionAndOSModelS3UpdateIfExists()
                    .ContinueWith(t => updateOSAndVersionSettings = t.Result),
                GetAppVersionAndOSModelAndOSVersionS3UpdateIfExists()
                    .ContinueWith(t => updateOSVersionAndVersionSettings = t.Result),
                GetAppVersionAndDsnS3UpdateIfExists()
                    .ContinueWith(t => updateVersionandDsnSettings = t.Result)).ConfigureAwait(false);

            // Pick the correct update for the customer's OS version compatibility status.
            // The order is important - prefer settings from most specialized (OS version) to least (version only)
            if (incompatibilityReason == IncompatibilityReason.OS)
            {
                // The code below is used as a safeguard to make sure that the customer can
                // update to the version which is compatible with their OS.
                return updateOSVersionAndVersionSettings;
            }

            // The most specific file present wins: device serial, then OS version, then OS model,
            // then version only. For example, if only the version-only and OS-model files exist,
            // the OS-model settings are returned. When the reason is OS, only the OS-version file
            // counts, and null is returned without it.
            return updateVersionandDsnSettings
                ?? updateOSVersionAndVersionSettings
                ?? updateOSAndVersionSettings
                ?? updateVersionSettings;
        }

        /// <summary>
        /// The four fetch methods share one URL template, and the base-class helpers fill it with
        /// progressively more specific keys. Each response is parsed by ProcessS3UpdateSettings.
        /// </summary>
        public Task<S3UpdateSettings> GetAppVersionS3UpdateIfExists()
        {
            var url = GetAppVersionUrl("https://updates.example/update/{0}.update");

            return MakeHttpRequest(url, ProcessS3UpdateSettings, null);
        }

        public Task<S3UpdateSettings> GetAppVersionAndOSModelS3UpdateIfExists()
        {
            var url = GetAppVersionAndOSModelUrl("https://updates.example/update/{0}.update");

            return MakeHttpRequest(url, ProcessS3UpdateSettings, null);
        }

        public Task<S3UpdateSettings> GetAppVersionAndOSModelAndOSVersionS3UpdateIfExists()
        {
            var url = GetAppVersionAndOSModelAndOSVersionUrl("https://updates.example/update/{0}.update");

            return MakeHttpRequest(url, ProcessS3UpdateSettings, null);
        }

        public Task<S3UpdateSettings> GetAppVersionAndDsnS3UpdateIfExists()
        {
            var url = GetAppVersionAndDeviceSerialNumber("https://updates.example/update/{0}.update");
            return MakeHttpRequest(url, ProcessS3UpdateSettings, null);
        }

        public Task CheckForUpdate()
        {
            return InternalCheckForUpdate(false);
        }

        public Task CheckForUpdateAndNotify()
        {
            return InternalCheckForUpdate(true);
        }

        private async Task InternalCheckForUpdate(bool notify)
        {
            // Compatibility is checked first because its reason decides both which settings are
            // chosen and which update path is taken.
            var incompatibilityReason = await _compatibilityChecker.CheckCompatibility().ConfigureAwait(false);
            var settings = await GetS3UpdateSettings(incompatibilityReason).ConfigureAwait(false);
            await TryPerformUpdate(settings, incompatibilityReason, notify).ConfigureAwait(false);
        }

        public async Task<bool> TryPerformUpdate([CanBeNull]IUpdateSettings settings,
                                     IncompatibilityReason incompatibilityReason, 
                                     bool notify)
        {
            // Returns false only when no settings were found or the customer is not eligible. A
            // true result does not mean an update was installed.
            if (settings == null || !_appUpdateService.IsCustomerEligibleForUpdate(settings))
            {
                return false;
            }

            if (settings.UpdateExists)
            {
                App.AddHealthMetric(HealthMetrics.Updater.UpdateFound, 1);

                if (incompatibilityReason == IncompatibilityReason.None)
                {
                    return await PerformCompatibleUpdate(settings, notify).ConfigureAwait(false);
                }

                // An incompatible update is announced but never installed, and the method still
                // returns true.
                PerformIncompatibleUpdate(settings, incompatibilityReason);
            }

            return true;
        }

        public async Task<bool> PerformCompatibleUpdate(IUpdateSettings settings, bool notify)
        {
            Guard.NotNull(settings, nameof(settings));

            // Without notify, the update installs immediately.
            if (notify)
            {
                var notifyTime = TimeSpan.FromSeconds(settings.AutoUpdateAfterTimeInSeconds);

                // With both flags set, the event is published and the method returns true without
                // installing, leaving installation to whoever handles the event. If the time is 0,
                // this branch is skipped even when NotifyUpdateForSync is true.
                if (settings.NotifyUpdateForSync && settings.AutoUpdateAfterTimeInSeconds != 0)
                {
                    // If NotifyUpdateForSync is set to true, we don't want to auto-install the update
                    // so we don't want this to timeout and install automatically.
                    _eventService.Publish(new UpdateAvailableEvent(settings, notifyTime));
                    return true;
                }

                // A time of 0 publishes no event.
                if (settings.AutoUpdateAfterTimeInSeconds != 0)
                {
                    _eventService.Publish(new UpdateAvailableEvent(settings, notifyTime));
                }

                // Waits the announced time before installing. For example, 300 seconds publishes
                // an event carrying five minutes, then installs after five minutes. With 0, the
                // delay completes at once.
                await Task.Delay(notifyTime).ConfigureAwait(false);
            }

            // The result reflects whether the installation succeeded.
            return await UpdateApp(settings).ConfigureAwait(false);
        }

        public void PerformIncompatibleUpdate(IUpdateSettings settings, IncompatibilityReason reason)
        {
            Guard.NotNull(settings, nameof(settings));

            _eventService.Publish(new IncompatibleUpdateAvailableEvent(settings, reason));
        }

        [CanBeNull]
        public async Task<S3UpdateSettings> ProcessS3UpdateSettings(HttpResponseMessage response)
        {
            Guard.NotNull(response, nameof(response));

            // A non-success status, such as a missing update file, yields null, so
            // GetS3UpdateSettings falls through to a less specific candidate.
            if (!response.IsSuccessStatusCode) return null;

            // A successful response with no content or unreadable JSON still produces settings,
            // built from an empty object.
            var jobject = new JObject();
            if (response.Content != null)
            {
                var jobjectOpt = await response.Content.TryReadAsJsonObjectAsync().ConfigureAwait(false);
                if (jobjectOpt != null) jobject = jobjectOpt;
            }
            return new S3UpdateSettings(jobject, _localization.CustomerRegion, _appSettings);
        }

        /// <summary>
        /// Installs in quiet installer mode. On failure it shows the failure dialog and returns
        /// false.
        /// </summary>
        private async Task<bool> UpdateApp(IUpdateSettings settings)
        {
            var success = await _appUpdateService.UpdateApp(settings, StubInstallerMode.Quiet).ConfigureAwait(false);

            if (!success)
            {
                await _appUpdateService.ShowUpdateFailedDialogAsync().ConfigureAwait(false);
            }

            return success;
        }
    }
}
