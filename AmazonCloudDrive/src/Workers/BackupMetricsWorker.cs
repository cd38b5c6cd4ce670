/*
 * Reports backup progress as business and health metrics, both on a repeating cycle and whenever a
 * backup finishes. RunLoopTask first subscribes to completion of each scheduled backup and of the
 * one-time manual upload, and keeps those subscriptions in step with schedule create and delete
 * events. It then sleeps until the next cycle is due and uploads snapshot counts. The cycle is
 * timed from LastSentBackupMetrics in the customer settings, so the interval carries across
 * restarts of the loop. Each upload records total and backed-up counts per media type for every
 * schedule and for the manual upload, tagged as foreground, background or complete.
 */
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.DriveWindow;
using JetBrains.Annotations;
using ReactiveUI;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Workers
{
    [UsedImplicitly]
    public class BackupMetricsWorker : RunLoopWorker
    {
        /// <summary>
        /// Says what triggered a report, which decides the app-status pivot attached to it.
        /// </summary>
        private enum MetricFireSource
        {
            Timer,
            BackupComplete,
        }

        /// <summary>
        /// Window passed to SampleFirst so that bursts of completion notifications from one
        /// transfer state are thinned out.
        /// </summary>
        private static readonly TimeSpan MinTimeBetweenBackupCompleteEvents = TimeSpan.FromMinutes(5.0);

        private readonly IGlobalBackupTransferState _globalBackupState;
        private readonly IBusinessMetricService _businessMetricService;
        private readonly IDriveWindowService _driveWindowService;
        /// <summary>
        /// Read through TryInvoke, which can yield null; every reader treats null as "no settings
        /// yet" and skips or falls back.
        /// </summary>
        private readonly Mutable<ICustomerSettings> _customerSettings;
        private readonly IClock _clock;
        private readonly IHealthMetricService _healthMetricService;

        public BackupMetricsWorker(
            [NotNull] IAppSettings appSettings,
            [NotNull] TickTockTimer timer,
            [NotNull] ILogger logger,
            [NotNull] IGlobalBackupTransferState globalBackupState,
            [NotNull] IBusinessMetricService businessMetricService,
            [NotNull] IDriveWindowService driveWindowService,
            [NotNull] Mutable<ICustomerSettings> customerSettings,
            [NotNull] IClock clock,
            [NotNull] IHealthMetricService healthMetricService) : base(appSettings, timer, logger)
        {
            _globalBackupState = globalBackupState;
            _businessMetricService = businessMetricService;
            _driveWindowService = driveWindowService;
            _customerSettings = customerSettings;
            _clock = clock;
            _healthMetricService = healthMetricService;
        }

        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.BackupMetrics;
        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.BackupMetrics;

        public override Action<Exception> UnhandledException
        {
            get; set;
        }

        /// <summary>
        /// Delegates to RunLoopTask, which is public as well, so it can also be driven directly
        /// with a token.
        /// </summary>
        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            await RunLoopTask(cancellationToken).ConfigureAwait(false);
        }

        public async Task RunLoopTask(CancellationToken cancellationToken)
        {
            // Every subscription created below is added to this one scope, so leaving the using
            // block disposes all of them together.
            var subscriptions = new CompositeDisposable();
            SetupInitialSubscriptions(subscriptions);
            using (subscriptions)
            {
                do
                {
                    // A zero or negative wait means a report is due now, for example on the first
                    // pass when none has ever been sent.
                    if (TimeForNextCycle().Ticks <= 0)
                    {
                        // UploadMetrics stamps LastSentBackupMetrics, so the TimeForNextCycle call
                        // just below then yields a full interval rather than zero.
                        UploadMetrics(MetricFireSource.Timer);
                    }

                    try
                    {
                        // The wait is recomputed after any upload; cancelling the token ends the
                        // delay with TaskCanceledException.
                        await Task.Delay(TimeForNextCycle(), cancellationToken).ConfigureAwait(false);
                    }
                    catch (TaskCanceledException)
                    {
                        // Returning inside the using block disposes every backup-complete
                        // subscription as the loop ends.
                        return;
                    }
                }
                while (!cancellationToken.IsCancellationRequested);
            }
        }

        /// <summary>
        /// Returns how long to wait before the next report, clamped to the range zero to
        /// BackupMetricsTimeInSeconds.
        /// </summary>
        private TimeSpan TimeForNextCycle()
        {
            var customerSettings = _customerSettings.TryInvoke();
            if (customerSettings == null)
            {
                // Without settings nothing can be stamped or sent, so the loop just waits a full
                // interval and checks again.
                return TimeSpan.FromSeconds(AppSettings.BackupMetricsTimeInSeconds);
            }

            if (!customerSettings.LastSentBackupMetrics.HasValue)
            {
                // No report has ever been sent, so one is due at once.
                return TimeSpan.Zero;
            }

            var next = customerSettings.LastSentBackupMetrics.Value + TimeSpan.FromSeconds(AppSettings.BackupMetricsTimeInSeconds);
            TimeSpan delta = next - _clock.Now;
            // Example with a 3600 s interval: if the last report was 1200 s ago, the delta is 2400
            // s and that is the wait; if it was 4000 s ago, the delta is -400 s and clamps to 0;
            // if the stamp lies ahead of the clock, the delta exceeds 3600 s and clamps to 3600.
            return TimeSpan.FromSeconds(Math.Min(AppSettings.BackupMetricsTimeInSeconds, Math.Max(0, delta.TotalSeconds)));
        }

        /// <summary>
        /// Tracks one completion subscription per schedule id, with the manual upload under the key
        /// "ManualUpload", so that later create and delete events can add or remove exactly one.
        /// </summary>
        private void SetupInitialSubscriptions(CompositeDisposable scope)
        {
            var subscriptionsPerSchedule = new Dictionary<string, IDisposable>();
            // Disposing the scope also empties the dictionary, so no stale subscription handles
            // stay reachable through it.
            Disposable.Create(subscriptionsPerSchedule.Clear).WithScope(scope);
            // Backup complete events
            var scheduledStates = _globalBackupState.ScheduledBackupTransferStates;
            // The schedules are copied into an array first, so the loop works on a fixed snapshot
            // rather than on the live collection.
            var copiess = new KeyValuePair<string, IScheduledBackupTransferState>[scheduledStates.Count];
            scheduledStates.CopyTo(copiess, 0);
            foreach (var storedSchedule in copiess)
            {
                subscriptionsPerSchedule.Add(storedSchedule.Key, ObserveBackupComplete(storedSchedule.Value, scope));
            }

            var oneTimeBackupTransferState = _globalBackupState.OneTimeBackupTransferState;
            if (oneTimeBackupTransferState != null)
            {
                // The one-time upload may not exist yet; if it is created later, the Create case
                // below picks it up.
                subscriptionsPerSchedule.Add("ManualUpload", ObserveBackupComplete(oneTimeBackupTransferState, scope));
            }

            _globalBackupState.OnBackupStateChanged
                              .Subscribe(change =>
                                         {
                                             var scheduleId = change.ScheduleId;
                                             // sub stays null when this id has no subscription
                                             // yet; both cases below rely on that.
                                             subscriptionsPerSchedule.TryGetValue(scheduleId, out var sub);
                                             switch (change.ChangeType)
                                             {
                                                 case ScheduleChangeType.Create:
                                                     IBackupTransferState newTransferState;
                                                     // The manual upload is not in the scheduled
                                                     // dictionary, so its state is read from
                                                     // OneTimeBackupTransferState instead.
                                                     if (scheduleId == "ManualUpload")
                                                     {
                                                         newTransferState = _globalBackupState.OneTimeBackupTransferState;
                                                     }
                                                     else
                                                     {
                                                         _globalBackupState.ScheduledBackupTransferStates
                                                                           .TryGetValue(scheduleId,
                                                                                        out var schedTransferState);
                                                         newTransferState = schedTransferState;
                                                     }

                                                     // A repeated Create for an id already tracked is
                                                     // ignored, which also keeps Dictionary.Add from
                                                     // throwing on a duplicate key; a Create whose state
                                                     // cannot be found adds nothing.
                                                     if (sub == null && newTransferState != null)
                                                     {
                                                         sub = ObserveBackupComplete(newTransferState, scope);
                                                         subscriptionsPerSchedule.Add(scheduleId, sub);
                                                     }

                                                     break;
                                                 case ScheduleChangeType.Delete:
                                                     if (sub != null)
                                                     {
                                                         // CompositeDisposable.Remove disposes the
                                                         // subscription as it takes it out of the scope.
                                                         scope.Remove(sub);
                                                         subscriptionsPerSchedule.Remove(scheduleId);
                                                     }

                                                     break;
                                             }
                                         }, UnhandledException)
                              .WithScope(scope);
        }

        /// <summary>
        /// Watches the State property of one transfer state and calls EvaluateState with the sender
        /// when it shows Completed, at most as often as SampleFirst lets through. The subscription
        /// is added to scope and also returned, so the caller can remove it for a single schedule.
        /// </summary>
        private IDisposable ObserveBackupComplete(ITransferState backupTransferState, CompositeDisposable scope)
        {
            return backupTransferState.ObservableForProperty(o => o.State)
                                      .Select(p => p.Sender)
                                      .Where(IsComplete)
                                      .SampleFirst(MinTimeBetweenBackupCompleteEvents)
                                      .Subscribe(EvaluateState, UnhandledException)
                                      .WithScope(scope);
        }


        /// <summary>
        /// Records one backup-complete event for the schedule whose state finished.
        /// </summary>
        private void EvaluateState(ITransferState state)
        {
            // The State is checked again because it may have moved on by the time the sampled
            // notification arrives.
            if (!IsComplete(state)) return;

            // A state that is not a scheduled backup is reported under the manual upload id.
            var globalBackupId = "ManualUpload"; // manual scheduleId is global
            if (state is IScheduledBackupTransferState scheduledState)
                globalBackupId = scheduledState.ScheduleId;

            // The app-status pivot here is always BackupComplete, because the source is fixed.
            _businessMetricService.AddBusinessMetric(BusinessMetrics.BackupComplete, 1, null, globalBackupId,
                LogEventLevel.Information, BusinessMetricAppStatus(MetricFireSource.BackupComplete).ToString());
            _healthMetricService.AddHealthMetricWithPivots(
                HealthMetrics.BackupMetrics.BackupComplete,
                new Enum[] {Pivots.BackupSessionEventType.BackupComplete}, 1, message: null, LogEventLevel.Information,
                suffix: null);
        }

        /// <summary>
        /// Sends one snapshot of counts for every schedule and for the manual upload; does nothing
        /// while there are no customer settings.
        /// </summary>
        private void UploadMetrics(MetricFireSource source)
        {
            var customerSettings = _customerSettings.TryInvoke();
            if (customerSettings == null) return;
            Logger.Debug("Sending upload metrics");
            // The stamp is set before any metric is recorded, so TimeForNextCycle restarts its
            // interval from this moment.
            customerSettings.LastSentBackupMetrics = _clock.Now;
            var schedules = _globalBackupState.ScheduledBackupTransferStates;
            foreach (var storedSchedule in schedules)
            {
                RecordTotalCountAutoSave(source, storedSchedule.Key, storedSchedule.Value);
                RecordBackupCountAutoSave(source, storedSchedule.Key, storedSchedule.Value);
            }

            // ignored for Device Backup (Auto save)
            RecordTotalCountOnDevice(source);
            RecordTotalCountManual(source);

            // ignored for Device Backup (Auto save)
            RecordBackupCountOnDevice(source);
            RecordBackupCountManual(source);
        }

        // ignored for Device Backup (Auto save)
        private void RecordTotalCountOnDevice(MetricFireSource source)
        {
        }

        /// <summary>
        /// Reports the total number of items the schedule counts, once per media type.
        /// </summary>
        private void RecordTotalCountAutoSave(MetricFireSource source, string backupId, IBackupTransferState backupTransferState)
        {
            RecordMetric(BusinessMetrics.TotalCountAutoSave, HealthMetrics.BackupMetrics.TotalCountAutoSave, source, backupTransferState,
                          backupId,
                          s => s.TotalCount);
        }

        /// <summary>
        /// Same total count for the one-time manual upload; RecordMetric skips it when no such
        /// upload exists.
        /// </summary>
        private void RecordTotalCountManual(MetricFireSource source)
        {
            RecordMetric(BusinessMetrics.TotalCountManual, HealthMetrics.BackupMetrics.TotalCountManual, source, _globalBackupState.OneTimeBackupTransferState,
                          "ManualUpload",
                          s => s.TotalCount);
        }

        // ignored for Device Backup (Auto save)
        private void RecordBackupCountOnDevice(MetricFireSource source)
        {
        }

        /// <summary>
        /// Reports the items already backed up, total minus remaining; for example 10 total with 3
        /// remaining reports 7.
        /// </summary>
        private void RecordBackupCountAutoSave(MetricFireSource source, string backupId, IBackupTransferState backupTransferState)
        {
            RecordMetric(BusinessMetrics.BackupCountAutoSave, HealthMetrics.BackupMetrics.BackupCountAutoSave, source, backupTransferState, backupId,
                          s => s.TotalCount - s.RemainingCount);
        }

        /// <summary>
        /// Backed-up count for the manual upload, computed the same way.
        /// </summary>
        private void RecordBackupCountManual(MetricFireSource source)
        {
            RecordMetric(BusinessMetrics.BackupCountManual, HealthMetrics.BackupMetrics.BackupCountManual, source, _globalBackupState.OneTimeBackupTransferState,
                          "ManualUpload",
                          s => s.TotalCount - s.RemainingCount);
        }

        /// <summary>
        /// Sends both the business and the health form of one metric; a null state, such as a
        /// missing manual upload, records nothing.
        /// </summary>
        private void RecordMetric(BusinessMetrics businessMetric, HealthMetrics.BackupMetrics healthMetric, MetricFireSource source, IBackupTransferState state, string backupId, Func<ITransferStats, int> statFunction)
        {
            if (state == null) return;
            RecordBusinessMetric(businessMetric, source, state, backupId, statFunction);
            RecordHealthMetric(healthMetric, state, statFunction);
        }

        /// <summary>
        /// Emits three business metrics, for photos, videos and other files, each pivoted by media
        /// type and by its own app status.
        /// </summary>
        private void RecordBusinessMetric(BusinessMetrics metricName, MetricFireSource source, IBackupTransferState state, string backupId, Func<ITransferStats, int> statFunction)
        {
            var photos = state.PhotoStats;
            _businessMetricService.AddBusinessMetric(metricName, statFunction(photos), Pivots.MediaType.Photos.ToString(), backupId,
                LogEventLevel.Information, AppStatusPivot(photos, source).ToString());
            var videos = state.VideoStats;
            _businessMetricService.AddBusinessMetric(metricName, statFunction(videos), Pivots.MediaType.Videos.ToString(), backupId,
                LogEventLevel.Information, AppStatusPivot(videos, source).ToString());
            var other = state.OtherStats;
            _businessMetricService.AddBusinessMetric(metricName, statFunction(other), Pivots.MediaType.Other.ToString(), backupId,
                LogEventLevel.Information, AppStatusPivot(other, source).ToString());
        }

        private static bool IsComplete(ITransferState state) => state.State.HasFlag(AggregatedTransferState.Completed);
        /// <summary>
        /// Stats count as complete when nothing remains, including the case of zero items in total.
        /// </summary>
        private static bool IsComplete(ITransferStats stats) => stats.RemainingCount == 0;

        /// <summary>
        /// A media type with nothing left to transfer is tagged BackupComplete even on a timer
        /// report; otherwise the tag depends on the source and on the drive window.
        /// </summary>
        private Pivots.BackupSessionEventType AppStatusPivot(ITransferStats stats, MetricFireSource source)
        {
            return IsComplete(stats) ? Pivots.BackupSessionEventType.BackupComplete : HealthMetricAppStatus(source);
        }

        /// <summary>
        /// Emits the metric for each of the three media types and, for each type with nothing
        /// remaining, adds one to that type's completion counter.
        /// </summary>
        private void RecordHealthMetric(HealthMetrics.BackupMetrics metricName, IBackupTransferState state, Func<ITransferStats, int> statFunction)
        {
            var photos = state.PhotoStats;
            _healthMetricService.AddHealthMetricWithPivots(metricName, new Enum[] { Pivots.MediaType.Photos }, statFunction(photos),message: null);
            if (IsComplete(photos))
                _healthMetricService.AddHealthMetric(HealthMetrics.MediaTypeComplete.PhotosComplete, 1);

            var videos = state.VideoStats;
            _healthMetricService.AddHealthMetricWithPivots(metricName, new Enum[] { Pivots.MediaType.Videos }, statFunction(videos), message: null);
            if (IsComplete(videos))
                _healthMetricService.AddHealthMetric(HealthMetrics.MediaTypeComplete.VideosComplete, 1);

            var other = state.OtherStats;
            _healthMetricService.AddHealthMetricWithPivots(metricName, new Enum[] { Pivots.MediaType.Other }, statFunction(other), message: null);
            if (IsComplete(other))
                _healthMetricService.AddHealthMetric(HealthMetrics.MediaTypeComplete.OtherComplete, 1);
        }

        /// <summary>
        /// On timer reports the status is Foreground while the drive window is open and Background
        /// otherwise; any source value not handled here throws.
        /// </summary>
        private Pivots.BackupSessionEventType BusinessMetricAppStatus(MetricFireSource source)
        {
            switch (source)
            {
                case MetricFireSource.Timer:
                    if (_driveWindowService.IsOpen)
                        return Pivots.BackupSessionEventType.Foreground;
                    return Pivots.BackupSessionEventType.Background;
                case MetricFireSource.BackupComplete:
                    return Pivots.BackupSessionEventType.BackupComplete;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Same mapping as BusinessMetricAppStatus, used for the non-complete case of
        /// AppStatusPivot.
        /// </summary>
        private Pivots.BackupSessionEventType HealthMetricAppStatus(MetricFireSource source)
        {
            switch (source)
            {
                case MetricFireSource.Timer:
                    if (_driveWindowService.IsOpen)
                        return Pivots.BackupSessionEventType.Foreground;
                    return Pivots.BackupSessionEventType.Background;
                case MetricFireSource.BackupComplete:
                    return Pivots.BackupSessionEventType.BackupComplete;
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
