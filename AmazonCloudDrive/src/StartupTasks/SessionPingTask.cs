/*
 * Emits periodic session telemetry once startup runs, using two timers. The first sends a ping
 * health metric on every tick. At most once per configured interval it also sends a deduplicated
 * session ping and remote-config reliability metrics. The second timer sends a sync-session
 * business metric while sync mode is on. The last report time is stored on the cloud database,
 * which is resolved lazily. A subscription made in the constructor tracks whether fetching changes
 * is stuck, and reporting ticks add a stuck metric.
 */
using Amazon.CloudDrive.Infrastructure;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.Services.Weblab.Model;
using Autofac.Core;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.StartupTasks
{
    public class SessionPingTask : StartupTask
    {
        private readonly IAppSettings _appSettings;
        private readonly ICloudDriveChangesService _changesService;
        private readonly Mutable<ICloudDriveDatabase> _cloudDbMutable;
        private readonly TickTockTimer _timer;
        private readonly Mutable<IAppModeHandler> _appModeHandler;
        private readonly IRemoteExperimentHelper _remoteExperimentHelper;

        /// <summary>
        /// Cached once resolved. It stays null while the container cannot provide the database, so
        /// each tick retries until resolution succeeds.
        /// </summary>
        private ICloudDriveDatabase? _cloudDb;
        /// <summary>
        /// Lock word passed by reference to the Interlock helpers. It is taken when changes report
        /// stuck, released when they recover, and tested on reporting ticks.
        /// </summary>
        private long _getChangesStuckLock;

        public SessionPingTask(
            IAppSettings appSettings,
            ICloudDriveChangesService changesService,
            Mutable<ICloudDriveDatabase> cloudDbMutable,
            TickTockTimer timer,
            Mutable<IAppModeHandler> appModeHandler,
            IRemoteExperimentHelper remoteExperimentHelper)
        {
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _changesService = changesService ?? throw new ArgumentNullException(nameof(changesService));
            _cloudDbMutable = cloudDbMutable ?? throw new ArgumentNullException(nameof(cloudDbMutable));
            _timer = timer ?? throw new ArgumentNullException(nameof(timer));
            _appModeHandler = appModeHandler ?? throw new ArgumentNullException(nameof(appModeHandler));
            _remoteExperimentHelper = remoteExperimentHelper ?? throw new ArgumentNullException(nameof(remoteExperimentHelper));

            _changesService.GetChangesStuck.Subscribe(isStuck =>
            {
                if (isStuck)
                {
                    Interlock.TryLock(ref _getChangesStuckLock);
                }
                else
                {
                    Interlock.Unlock(ref _getChangesStuckLock);
                }
            });
        }

        protected override Task InternalRun(StartupContext args)
        {
            // Intervals are passed as delegates over the settings rather than as fixed TimeSpans.
            _timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.SessionPingTimeInSeconds), OnTick);
            _timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.SyncSessionPingTimeInSeconds), OnSyncTick);
            return Task.FromResult(true);
        }

        private void OnTick(DateTimeOffset tick)
        {
            var dimensions = new Dictionary<string, long> { { "Ping", 1 } };

            // Resolving ICloudDriveDatabase before the IoC container is loaded will throw a DependencyResolutionException,
            // so the first several ticks will be handled with no logging before the database can be resolved.
            _cloudDb = _cloudDb ?? TryInvokeWithNoLogging(_cloudDbMutable);
            if (_cloudDb != null)
            {
                // A missing last report time becomes DateTimeOffset.MinValue, so the first tick
                // that has a database always reports. Both times are converted to UTC before they
                // are subtracted.
                var timeSinceLastSessionPingReportedUtc = (_cloudDb.LastSessionPingReported ?? DateTimeOffset.MinValue).ToUniversalTime();
                var tickUtc = tick.ToUniversalTime();
                // Example: with a 300-second interval and a last report at 10:00:00, a tick at
                // 10:04:59 gives 299 seconds and is skipped. A tick at 10:05:00 gives 300 and
                // reports.
                if ((tickUtc - timeSinceLastSessionPingReportedUtc).TotalSeconds >= _appSettings.SessionPingTimeInSeconds)
                {
                    // This health metric will alarm if we don't continue to receive data.
                    App.AddHealthMetricWithPivot(HealthMetrics.Session.DedupedPing, Pivots.SoftwareVersion.CurrentVersion);
                    RecordRemoteConfigReliabilityMetrics();
                    // Storing the tick time here is what spaces out the deduped ping. The stuck
                    // check below runs only on reporting ticks.
                    _cloudDb.LastSessionPingReported = tickUtc;

                    if (Interlock.IsLocked(ref _getChangesStuckLock))
                    {
                        dimensions.Add("GetChangesStuck", 1);
                        App.AddHealthMetricWithDimensions(HealthMetrics.Session.GetChangesStuck);
                        App.AddBusinessMetric(BusinessMetrics.GetChangesStuck);
                    }
                }
            }

            // Sent on every tick, even before the database resolves and when the deduped ping is
            // skipped.
            App.AddHealthMetricWithDimensions(HealthMetrics.Session.Ping);
        }

        private void OnSyncTick(DateTimeOffset tick)
        {
            // Resolved on each sync tick. A resolution failure gives null, and the metric is
            // skipped.
            var appMode = TryInvokeWithNoLogging(_appModeHandler);
            if (appMode?.IsSyncModeOn ?? false)
            {
                App.AddBusinessMetric(BusinessMetrics.SyncSession);
            }
        }

        [CanBeNull]
        public static T TryInvokeWithNoLogging<T>(Mutable<T> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            try
            {
                return func();
            }
            catch (DependencyResolutionException)
            {
                return default;
            }
        }

        private void RecordRemoteConfigReliabilityMetrics()
        {
            // Reports the config's three treatment values as counts, then a separate metric
            // pivoted by the treatment this device resolves to.
            RemoteExperiment remoteConfig = _appSettings.RemoteConfigReliability;

            // Record the total dimensions of each config.
            App.AddHealthMetricWithPivot(HealthMetrics.RemoteConfigReliability.RemoteConfigTreatment, Pivots.WeblabTreatmentType.TreatmentControl, (long)remoteConfig.TreatmentControl);
            App.AddHealthMetricWithPivot(HealthMetrics.RemoteConfigReliability.RemoteConfigTreatment, Pivots.WeblabTreatmentType.TreatmentT1, (long)remoteConfig.TreatmentT1);
            App.AddHealthMetricWithPivot(HealthMetrics.RemoteConfigReliability.RemoteConfigTreatment, Pivots.WeblabTreatmentType.TreatmentT2, (long)remoteConfig.TreatmentT2);

            // Record which treatment this device is on
            var remoteConfigTreatment = _remoteExperimentHelper.GetTreatment(remoteConfig);
            var currTreatmentPivot = Pivots.PivotFromRemoteHelperTreatment(remoteConfigTreatment);
            App.AddHealthMetricWithPivot(HealthMetrics.RemoteConfigReliability.DeviceTreatment, currTreatmentPivot);
        }
    }
}
