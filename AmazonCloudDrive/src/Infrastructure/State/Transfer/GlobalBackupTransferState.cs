/*
 * Tracks upload progress for backups, both one-time uploads and scheduled backups. It turns
 * per-schedule rows from the manual upload database into a global total, per-schedule state
 * objects and an estimate of upload seconds left. InternalRefresh clears the per-schedule stats
 * without raising events and re-adds every row through AggregateBackupStat, which finds or creates
 * each state through GetOrCreateBackupTransferState. It then updates the global stats, the rate
 * estimates and the time left. InternalWireEvents subscribes to cloud drive and transfer events
 * that trigger refreshes, add or remove schedule states, and pass scan-request and
 * enumeration-time updates to a tracked schedule. EvaluateState sets the one-time and scheduled
 * flags in AggregatedBackupTransferState, and announces name conflicts when a schedule first
 * reaches Completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics.Xray;
using Amazon.CloudDrive.Diagnostics.Xray.Models;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using JetBrains.Annotations;
using NullGuard;
using Serilog;
using ReactiveUI;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.UI;
using Newtonsoft.Json.Linq;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer
{
    /// <summary>
    /// Backup-specific global transfer state, built on GlobalTransferState; changes to its added
    /// properties are raised through RaiseAndSetIfChanged so observers see them.
    /// </summary>
    public sealed class GlobalBackupTransferState : GlobalTransferState, IGlobalBackupTransferState
    {
        /// <summary>
        /// Backing field for ScheduledBackupsPaused, which is written only by
        /// EvaluateSchedulesState.
        /// </summary>
        private bool _scheduledBackupsPaused;
        /// <summary>
        /// Snippet name passed to the report model in CreateReportData.
        /// </summary>
        private const string XRaySnippetName = "globalBackupState";

        private readonly IManualUploadDatabase _db;
        private readonly ISchedulesManager _schedulesManager;
        private readonly IEventService _eventService;
        /// <summary>
        /// Announces Create, Modify and Delete changes for the one-time state and for each schedule
        /// state; exposed as OnBackupStateChanged and disposed in Dispose.
        /// </summary>
        private readonly Subject<BackupStateChange> _backupStateChanged;
        /// <summary>
        /// Guards ScheduledBackupTransferStates in the event handlers, in evaluation, in clearing
        /// and in create or remove.
        /// </summary>
        private readonly object _scheduledBackupsLock;

        // Variables to store upload rate calculations
        private double _multipartUploadBps;
        /// <summary>
        /// Smoothed rates in bytes per second produced by CalculateBps; zero means there is no
        /// estimate yet for that upload kind.
        /// </summary>
        private double _simpleUploadBps;
        private long _multipartUploadSecondsLeft;
        private long _simpleUploadSecondsLeft;
        /// <summary>
        /// Backing field for TotalUploadSecondsLeft, the sum of the two per-kind estimates.
        /// </summary>
        private long _totalUploadSecondsLeft;

        /// <summary>
        /// Queued byte totals at the last accepted sample; the rate comes from how far the queue
        /// shrank since then.
        /// </summary>
        private long _previousMultipartUploadBytes;
        private long _previousSimpleUploadBytes;
        /// <summary>
        /// Time of the last accepted sample for each kind; CalculateBps moves it only when it takes
        /// a sample.
        /// </summary>
        private DateTime _lastMultipartBpsCalculationTime;
        private DateTime _lastSimpleBpsCalculationTime;

        /// <summary>
        /// A refresh 400 ms after the last sample keeps the current rate and leaves the baseline
        /// alone, so the next sample measures across the whole span rather than a noisy sliver.
        /// </summary>
        private const int MinimumIntervalMilliseconds = 1000; // 1 second minimum interval
        /// <summary>
        /// Caps each step: with a current rate of 100,000 B/s, a new rate is held between 20,000
        /// and 500,000 B/s.
        /// </summary>
        private const double MaxBpsChangeThreshold = 5.0; // Max factor change allowed between measurements (500%)
        
        // Track previous counts for suspended and canceled entries
        private long _previousSuspendedCount;
        /// <summary>
        /// Suspended and canceled totals from the previous refresh; a rise in either resets the
        /// rate estimates.
        /// </summary>
        private long _previousCanceledCount;

        /// <summary>
        /// Backing field for AggregatedBackupTransferState, a set of flags for one-time and
        /// scheduled backups.
        /// </summary>
        private AggregatedBackupTransferState _aggregatedBackupTransferState;
        
        /// <summary>
        /// The base constructor receives the shared arguments before these checks run; the checks
        /// then throw ArgumentNullException for the first null argument, in parameter order.
        /// </summary>
        public GlobalBackupTransferState(
            [AllowNull] IManualUploadDatabase db,
            [AllowNull] IObservable<ICloudDriveEvent> cloudDriveEvents,
            [AllowNull] IObservable<ITransferEvent> transferEvents,
            [AllowNull] TickTockTimer timer,
            [AllowNull] IAppSettings appSettings,
            [AllowNull] ISchedulers schedulers,
            [AllowNull] IWorkersStateMachine workersStateMachine,
            [AllowNull] ISchedulesManager schedulesManager,
            [AllowNull] IEventService eventService,
            [AllowNull] ILogger logger)
            : base(cloudDriveEvents, transferEvents, timer, appSettings, schedulers, workersStateMachine, logger)
        {
            if (db == null)
                throw new ArgumentNullException("db", "[NullGuard] db is null.");
 
            if (cloudDriveEvents == null)
                throw new ArgumentNullException("cloudDriveEvents", "[NullGuard] cloudDriveEvents is null.");
 
            if (transferEvents == null)
                throw new ArgumentNullException("transferEvents", "[NullGuard] transferEvents is null.");
 
            if (timer == null)
                throw new ArgumentNullException("timer", "[NullGuard] timer is null.");
 
            if (appSettings == null)
                throw new ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");
 
            if (schedulers == null)
                throw new ArgumentNullException("schedulers", "[NullGuard] schedulers is null.");
 
            if (workersStateMachine == null)
                throw new ArgumentNullException("workersStateMachine", "[NullGuard] workersStateMachine is null.");
 
            if (schedulesManager == null)
                throw new ArgumentNullException("schedulesManager", "[NullGuard] schedulesManager is null.");
 
            if (eventService == null)
                throw new ArgumentNullException("eventService", "[NullGuard] eventService is null.");
 
            if (logger == null)
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
 
            // The lock object and the schedule dictionary are created here, so every method that
            // locks can rely on them being non-null.
            _scheduledBackupsLock = new object();
            _db = db;
            _schedulesManager = schedulesManager;
            _eventService = eventService;

            _backupStateChanged = new Subject<BackupStateChange>();

            // Initialize upload rate variables
            _multipartUploadBps = 0;
            _simpleUploadBps = 0;
            // A zero baseline means the first sample sees 0 minus the queued total, which is never
            // positive, so it only records the queued total and returns 0; a real rate needs a
            // second sample at least a second later.
            _previousMultipartUploadBytes = 0;
            _previousSimpleUploadBytes = 0;
            // Timestamps start at construction, so a refresh within the first second returns the
            // zero rate without taking a sample.
            _lastMultipartBpsCalculationTime = DateTime.Now;
            _lastSimpleBpsCalculationTime = DateTime.Now;
            
            // Initialize suspended and canceled counts
            _previousSuspendedCount = 0;
            _previousCanceledCount = 0;

            // Initialize seconds left variables
            _multipartUploadSecondsLeft = 0;
            _simpleUploadSecondsLeft = 0;
            _totalUploadSecondsLeft = 0;

            // Keyed by schedule id; the "ManualUpload" id is kept apart in
            // OneTimeBackupTransferState and never enters this dictionary.
            ScheduledBackupTransferStates = new Dictionary<string, IScheduledBackupTransferState>();
        }

        /// <summary>
        /// Rebuilds every stat from the database on each call, so state left by earlier refreshes
        /// matters only for the rate estimates and the previous counters.
        /// </summary>
        protected override void InternalRefresh()
        {
            // ToList runs the query once before any state is cleared, and the loop below reads
            // that snapshot.
            var stats = _db.GetGlobalStatsWithMultipart().ToList();
            // Needed because AggregateBackupStat only adds to each state's stats; without the
            // clear, each refresh would add the same rows again and double the counts.
            ClearWithoutEventsTriggering();
            
            // All counters start at zero; every row is summed in, including the simple and
            // multipart queued bytes that the per-schedule stats do not carry.
            TransferStatsValue globalStatsValue = default(TransferStatsValue);
            // Each row goes both into its own schedule's state and into the global total. A row
            // whose schedule cannot be resolved is dropped from the schedule states but still
            // counts globally.
            foreach (var stat in stats)
            {
                AggregateBackupStat(stat);
                globalStatsValue.InProgressCount += stat.InProgressCount;
                globalStatsValue.QueuedCount += stat.QueuedCount;
                globalStatsValue.FailedCount += stat.FailedCount;
                globalStatsValue.CompletedCount += stat.CompletedCount;
                globalStatsValue.CanceledCount += stat.CanceledCount;
                globalStatsValue.SuspendedCount += stat.SuspendedCount;
                globalStatsValue.InProgressBytes += stat.InProgressBytes;
                globalStatsValue.QueuedBytes += stat.QueuedBytes;
                globalStatsValue.FailedBytes += stat.FailedBytes;
                globalStatsValue.CompletedBytes += stat.CompletedBytes;
                globalStatsValue.CanceledBytes += stat.CanceledBytes;
                globalStatsValue.SuspendedBytes += stat.SuspendedBytes;
                globalStatsValue.SimpleUploadQueuedBytes += stat.SimpleUploadQueuedBytes;
                globalStatsValue.MultipartUploadQueuedBytes += stat.MultipartUploadQueuedBytes;
            }

            // A listed schedule with no database rows still gets a state object, if its record can
            // be found, by adding an empty Image row whose counts are all zero.
            foreach (var schedule in _schedulesManager.ListSchedules())
            {
                if (!ScheduledBackupTransferStates.ContainsKey(schedule.ScheduleId))
                {
                    var stat = new BackupTransferStatsValue()
                    {
                        ScheduleId = schedule.ScheduleId,
                        ContentType = ContentType.Image,
                    };
                    AggregateBackupStat(stat);
                    // We can ignore the Global Stats because we have added all the stats to Global above.
                }
            }

            // The global stats are replaced by the sum of all rows.
            this.Stats.Update(globalStatsValue);
            
            // Detect if any counter has progressed since last calculation
            bool countersProgressed = this.Stats.SuspendedCount > _previousSuspendedCount || 
                                      this.Stats.CanceledCount > _previousCanceledCount;
            
            // Update previous counters for next calculation
            _previousSuspendedCount = this.Stats.SuspendedCount;
            _previousCanceledCount = this.Stats.CanceledCount;
            
            // If counters progressed, reset BPS calculations to avoid invalid estimates
            if (countersProgressed)
            {
                // Rates restart from zero with the current queued totals as the new baseline, so
                // the next estimate measures only what happens from here on.
                _multipartUploadBps = 0;
                _simpleUploadBps = 0;
                _previousMultipartUploadBytes = this.Stats.MultipartUploadQueuedBytes;
                _previousSimpleUploadBytes = this.Stats.SimpleUploadQueuedBytes;
                _lastMultipartBpsCalculationTime = DateTime.Now;
                _lastSimpleBpsCalculationTime = DateTime.Now;
            }
            else
            {
                // Calculate upload BPS for multipart uploads
                _multipartUploadBps = CalculateBps(
                    this.Stats.MultipartUploadQueuedBytes,
                    ref _previousMultipartUploadBytes,
                    ref _lastMultipartBpsCalculationTime,
                    _multipartUploadBps);
                
                // Calculate upload BPS for simple uploads
                _simpleUploadBps = CalculateBps(
                    this.Stats.SimpleUploadQueuedBytes,
                    ref _previousSimpleUploadBytes,
                    ref _lastSimpleBpsCalculationTime,
                    _simpleUploadBps);
            }
            
            // Calculate seconds left
            // For multipart uploads: use multipart BPS if available, otherwise estimate from simple
            if (_multipartUploadBps > 0)
            {
                // Example: 100,000,000 queued multipart bytes at 2,000,000 B/s gives 50 seconds;
                // the cast to long drops any fraction.
                _multipartUploadSecondsLeft = (long)(this.Stats.MultipartUploadQueuedBytes / _multipartUploadBps);
            }
            else if (this.Stats.MultipartUploadQueuedBytes > 0)
            {
                // Estimate using simple upload BPS multiplied by 25 (since simple is 25x slower)
                if (_simpleUploadBps > 0)
                {
                    // Example: with a simple rate of 40,000 B/s, multipart is taken as 1,000,000
                    // B/s, so 50,000,000 queued bytes give 50 seconds.
                    _multipartUploadSecondsLeft = (long)(this.Stats.MultipartUploadQueuedBytes / (_simpleUploadBps * 25));
                }
                else
                {
                    // With no rate for either kind, the estimate is 0, which reads the same as
                    // nothing queued.
                    _multipartUploadSecondsLeft = 0;
                }
            }
            else
            {
                _multipartUploadSecondsLeft = 0;
            }
            
            // For simple uploads: use simple BPS if available, otherwise estimate from multipart
            if (_simpleUploadBps > 0)
            {
                // Example: 2,000,000 queued simple bytes at 40,000 B/s gives 50 seconds.
                _simpleUploadSecondsLeft = (long)(this.Stats.SimpleUploadQueuedBytes / _simpleUploadBps);
            }
            else if (this.Stats.SimpleUploadQueuedBytes > 0)
            {
                // Estimate using multipart BPS divided by 25 (since simple is 25x slower)
                if (_multipartUploadBps > 0)
                {
                    // Example: a multipart rate of 1,000,000 B/s gives an assumed simple rate of
                    // 40,000 B/s, so 2,000,000 queued bytes give 50 seconds.
                    _simpleUploadSecondsLeft = (long)(this.Stats.SimpleUploadQueuedBytes / (_multipartUploadBps / 25));
                }
                else
                {
                    _simpleUploadSecondsLeft = 0;
                }
            }
            else
            {
                _simpleUploadSecondsLeft = 0;
            }
            
            // Calculate total upload seconds left
            TotalUploadSecondsLeft = _multipartUploadSecondsLeft + _simpleUploadSecondsLeft;
        }
        
        /// <summary>
        /// Returns the new smoothed rate for one upload kind. Through the ref parameters it moves
        /// that kind's baseline and timestamp, but only when it takes a sample.
        /// </summary>
        private static double CalculateBps(
            long currentBytes, 
            ref long previousBytes, 
            ref DateTime lastCalculationTime,
            double currentBps)
        {
            var now = DateTime.Now;
            // Local time is used for both ends of the interval, so the elapsed span is what
            // matters here.
            var timeSinceLastCalc = now - lastCalculationTime;
            
            // Skip calculation if interval is too short
            if (timeSinceLastCalc.TotalMilliseconds < MinimumIntervalMilliseconds)
            {
                return currentBps;
            }
            
            // Calculate bytes transferred since last measurement
            var bytesTransferred = previousBytes - currentBytes;
            
            // If no bytes were transferred, decrease BPS estimate (for suspended transfers)
            if (bytesTransferred <= 0)
            {
                // Gradually decrease BPS to represent no progress
                previousBytes = currentBytes;
                // The baseline moves to the current total so that growth in the queue is not
                // carried into the next sample.
                lastCalculationTime = now;
                // Example: 1,000 B/s decays to 900 and then 810. A positive rate stays positive
                // here, so the seconds-left code keeps using the decayed rate instead of the
                // cross-kind fallback.
                return Math.Max(0, currentBps * 0.9); // Decrease by 10% each time
            }
            
            // Calculate rate: bytes / seconds
            var rateInBytesPerSecond = bytesTransferred / (timeSinceLastCalc.TotalMilliseconds / 1000.0);
            
            double newBps;
            // With a current rate of 100,000 B/s: a measured 800,000 (ratio 8) is capped at
            // 500,000; a measured 10,000 (ratio 0.1) is floored at 20,000; a measured 200,000
            // blends to 0.3×200,000 + 0.7×100,000 = 130,000.
            if (currentBps > 0)
            {
                // Apply exponential moving average with spike protection
                var changeMagnitude = rateInBytesPerSecond / currentBps;
                if (changeMagnitude > MaxBpsChangeThreshold)
                {
                    newBps = currentBps * MaxBpsChangeThreshold;
                }
                else if (changeMagnitude < 1.0 / MaxBpsChangeThreshold)
                {
                    newBps = currentBps / MaxBpsChangeThreshold;
                }
                else
                {
                    newBps = rateInBytesPerSecond * 0.3 + currentBps * 0.7;
                }
            }
            else
            {
                // With no prior rate, the first measured rate is taken as it is, with no clamp.
                newBps = rateInBytesPerSecond;
            }
            
            // The baseline and time move only after a rate is computed, so each sample covers the
            // span since the last accepted one.
            previousBytes = currentBytes;
            lastCalculationTime = now;
            
            return newBps;
        }

        /// <summary>
        /// Each subscription is tied to scope, so disposing scope ends all of them. Handlers run on
        /// the task pool, except the multipart-part handler, which observes on the main thread
        /// scheduler.
        /// </summary>
        protected override void InternalWireEvents(
            IObservable<ICloudDriveEvent> cloudDriveEvents,
            IObservable<ITransferEvent> transferEvent,
            ISchedulers schedulers,
            CompositeDisposable scope)
        {
            // A retry intent, or an upload status at Errored or beyond, triggers a refresh. The
            // status stream is throttled, so a burst of failures leads to one refresh after two
            // quiet seconds.
            cloudDriveEvents
                .OfType<RetryErroredUploadsIntent>().ToUnit()
                .Merge(transferEvent
                    .OfType<UploadStatusEvent>()
                    .Where(e => e.Status >= TransferStatus.Errored)
                    .Throttle(TimeSpan.FromSeconds(2)).ToUnit())
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(_ => Refresh())
                .WithScope(scope);

            // A Modify event for a schedule that is not tracked is ignored. For a tracked one, the
            // refresh and the Modify notification happen while the lock is held.
            cloudDriveEvents.OfType<ScheduleChangedEvent>()
                .Where(e => e.ScheduleChangeType == ScheduleChangeType.Modify && e.Record != null)
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(e =>
                {
                    lock (_scheduledBackupsLock)
                    {
                        if (!ScheduledBackupTransferStates.ContainsKey(e.Record.ScheduleId))
                        {
                            return;
                        }

                        Refresh();
                        _backupStateChanged.OnNext(new BackupStateChange(ScheduleChangeType.Modify, e.Record.ScheduleId));
                    }
                })
                .WithScope(scope);

            // GetOrCreateBackupTransferState adds the state and emits Create when it is new. A
            // refresh follows only when the schedule resolved to a state.
            cloudDriveEvents.OfType<ScheduleChangedEvent>()
                .Where(e => e.ScheduleChangeType == ScheduleChangeType.Create && e.Record != null)
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(e =>
                {
                    var transferState = GetOrCreateBackupTransferState(e.Record?.ScheduleId);
                    if (transferState != null)
                    {
                        Refresh();
                    }
                })
                .WithScope(scope);

            cloudDriveEvents.OfType<ScheduleChangedEvent>()
                .Where(e => e.ScheduleChangeType == ScheduleChangeType.Delete && e.Record != null)
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(e =>
                {
                    // Removing subtracts the schedule's stats from the global total and emits
                    // Delete. Unknown ids do nothing.
                    RemoveBackupTransferState(e.Record?.ScheduleId);
                    // Need to evaluate because when all Oneoff backups are in non-progress state EvaluateState wouldn't be executed later.
                    EvaluateState();
                })
                .WithScope(scope);

            // Passes the queued scan request's state to the matching schedule state; requests for
            // untracked schedules are dropped.
            cloudDriveEvents
                .OfType<ScheduleBackupRequestQueueEvent>()
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(e =>
                {
                    lock (_scheduledBackupsLock)
                    {
                        var scanRequest = e.ScanRequest;
                        var scheduleId = scanRequest.Record.ScheduleId;
                        if (ScheduledBackupTransferStates.TryGetValue(scheduleId, out var transferState))
                        {
                            transferState.RefreshState(scanRequestState: scanRequest.ScanRequestState);
                        }
                    }
                })
                .WithScope(scope);

            // Asks the matching schedule state to reload its last enumeration time; untracked ids
            // are ignored.
            cloudDriveEvents
                .OfType<RefreshScheduleLastEnumerationTimeEvent>()
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(e =>
                {
                    lock (_scheduledBackupsLock)
                    {
                        if (ScheduledBackupTransferStates.TryGetValue(e.ScheduleId, out var transferState))
                        {
                            transferState.RefreshLastEnumerationTime();
                        }
                    }
                })
                .WithScope(scope);

            // Each completed multipart part can change the queued bytes. Throttling runs one
            // refresh once completions pause for a second.
            cloudDriveEvents
                .OfType<MultipartUploadPartCompletedEvent>()
                .ObserveOn(schedulers.MainThreadScheduler)
                .Throttle(TimeSpan.FromSeconds(1))
                .Subscribe(_ => Refresh())
                .WithScope(scope);
        }

        /// <summary>
        /// The worker type the base class uses for backup uploads.
        /// </summary>
        protected override Type TransferWorkerType => typeof(BackupUploaderWorker);

        /// <summary>
        /// Serializes a report model built from this state with the Xray serializer, and returns it
        /// as a single-item sequence in an already-completed task.
        /// </summary>
        public override Task<IEnumerable<JObject>> CreateReportData()
        {
            var payload = new GlobalTransferStateReportModel(XRaySnippetName, this);
            return Task.FromResult(
                JObject.FromObject(payload, XrayReporter.DefaultJsonSerializer).FromSingle())
                ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Collections.Generic.IEnumerable`1<Newtonsoft.Json.Linq.JObject>> Amazon.CloudDrive.Infrastructure.State.Transfer.GlobalBackupTransferState::CreateReportData()' is null.");
        }

        /// <summary>
        /// Order matters here: the one-time state and the schedules set their flags before
        /// base.EvaluateState runs. A one-time state with no stats, or with every count zero, is
        /// removed, and its stats are subtracted from the global total.
        /// </summary>
        public override void EvaluateState()
        {
            if (OneTimeBackupTransferState?.Stats == null || OneTimeBackupTransferState.Stats.HasAllCountsZero())
            {
                RemoveBackupTransferState("ManualUpload");
                AggregatedBackupTransferState &= ~AggregatedBackupTransferState.OneTimeBackups;
            }
            else
            {
                AggregatedBackupTransferState |= AggregatedBackupTransferState.OneTimeBackups;
                OneTimeBackupTransferState.EvaluateState();
            }
           
            EvaluateSchedulesState();
           
            base.EvaluateState();
        }
        
        /// <summary>
        /// ScheduledBackupsPaused is true when every schedule with no error or a retriable error is
        /// paused. All over an empty set is true, so having no schedules, or only schedules with
        /// non-retriable errors, also reports paused.
        /// </summary>
        private void EvaluateSchedulesState()
        {
            lock (_scheduledBackupsLock)
            {
                ScheduledBackupsPaused = ScheduledBackupTransferStates.Values
                    .Where(s => s.Error == ScheduleError.None || s.Error.IsRetriable())
                    .All(s => s.Paused);
                
                ScheduledBackupTransferStates.Values.ForEach(transferState =>
                {
                    // Store the previous state before updating
                    var previousState = transferState.State;
                    // The state is read before and after evaluation, so the conflicts check runs
                    // once per move into Completed and not on every evaluation while it stays
                    // completed.
                    var wasCompleted = previousState.HasFlag(AggregatedTransferState.Completed);
                    
                    // Update the transfer state
                    transferState.EvaluateState();
                    
                    // Check if we've just transitioned to completed state
                    var isNowCompleted = transferState.State.HasFlag(AggregatedTransferState.Completed);
                    if (!wasCompleted && isNowCompleted)
                    {
                        // Schedule has just completed - check for name conflicts
                        PublishScheduleWithConflictsCompletedEvent(transferState);
                    }
                });
                
                // The ScheduledBackups flag reflects only whether any schedule state exists, not
                // whether any of them is active.
                if (ScheduledBackupTransferStates.Any())
                {
                    AggregatedBackupTransferState |= AggregatedBackupTransferState.ScheduledBackups;
                }
                else
                {
                    AggregatedBackupTransferState &= ~AggregatedBackupTransferState.ScheduledBackups;
                }
            }
        }

        /// <summary>
        /// Asks the database how many file-name conflicts the schedule has, and publishes the
        /// resolve event only when that count is positive.
        /// </summary>
        private void PublishScheduleWithConflictsCompletedEvent(IScheduledBackupTransferState transferState)
        {
            var scheduleId = transferState.ScheduleId;
            
            // Check if the schedule has any name conflicts
            var conflictsCount = _db.CountFileNameConflicts(scheduleId);
            if (conflictsCount <= 0)
            {
                return;
            }
            
            _eventService.Publish(new ResolveScheduleNameConflictsEvent(scheduleId, conflictsCount));
        }

        /// <summary>
        /// Zeroes the per-kind and total stats of the one-time state and of every schedule state,
        /// then lets the base class clear its own state.
        /// </summary>
        public override void Clear()
        {
            OneTimeBackupTransferState?.PhotoStats.Clear();
            OneTimeBackupTransferState?.VideoStats.Clear();
            OneTimeBackupTransferState?.OtherStats.Clear();
            OneTimeBackupTransferState?.Stats.Clear();

            lock (_scheduledBackupsLock)
            {
                foreach (var scheduledTransferState in this.ScheduledBackupTransferStates.Values)
                {
                    scheduledTransferState.PhotoStats.Clear();
                    scheduledTransferState.VideoStats.Clear();
                    scheduledTransferState.OtherStats.Clear();
                    scheduledTransferState.Stats.Clear();
                }
            }
            
            base.Clear();
        }

        /// <summary>
        /// Same clearing as Clear, but ends in the base class's no-event variant; InternalRefresh
        /// uses it before re-adding every row.
        /// </summary>
        public override void ClearWithoutEventsTriggering()
        {
            OneTimeBackupTransferState?.PhotoStats.Clear();
            OneTimeBackupTransferState?.VideoStats.Clear();
            OneTimeBackupTransferState?.OtherStats.Clear();
            OneTimeBackupTransferState?.Stats.Clear();

            lock (_scheduledBackupsLock)
            {
                foreach (var scheduledTransferState in this.ScheduledBackupTransferStates.Values)
                {
                    scheduledTransferState.PhotoStats.Clear();
                    scheduledTransferState.VideoStats.Clear();
                    scheduledTransferState.OtherStats.Clear();
                    scheduledTransferState.Stats.Clear();
                }
            }
            
            base.ClearWithoutEventsTriggering();
        }

        /// <summary>
        /// Null until a "ManualUpload" row or event creates it, and null again after EvaluateState
        /// or a delete removes it.
        /// </summary>
        [CanBeNull]
        public IBackupTransferState OneTimeBackupTransferState { get; private set; }

        /// <summary>
        /// Getter only; the dictionary is created in the constructor and only its contents change.
        /// </summary>
        [AllowNull]
        public IDictionary<string, IScheduledBackupTransferState> ScheduledBackupTransferStates { get; }
        
        /// <summary>
        /// The OneTimeBackups and ScheduledBackups flags are set and cleared separately. A change
        /// notification is raised only when the combined value differs.
        /// </summary>
        public AggregatedBackupTransferState AggregatedBackupTransferState
        {
            get => _aggregatedBackupTransferState;
            private set => this.RaiseAndSetIfChanged(ref _aggregatedBackupTransferState, value);
        }

        /// <summary>
        /// Subscribers see Create, Modify and Delete changes for schedule ids and for
        /// "ManualUpload".
        /// </summary>
        public IObservable<BackupStateChange> OnBackupStateChanged => _backupStateChanged;

        public bool ScheduledBackupsPaused
        {
            get => _scheduledBackupsPaused;
            private set => this.RaiseAndSetIfChanged(ref _scheduledBackupsPaused, value);
        }
        
        /// <summary>
        /// Written by InternalRefresh after each refresh, with a notification only when the value
        /// changes.
        /// </summary>
        public long TotalUploadSecondsLeft
        {
            get => _totalUploadSecondsLeft;
            set => this.RaiseAndSetIfChanged(ref _totalUploadSecondsLeft, value);
        }

        /// <summary>
        /// Rows whose schedule cannot be resolved (an empty id, or no schedule record) are dropped
        /// without counting toward any state.
        /// </summary>
        private void AggregateBackupStat(BackupTransferStatsValue stat)
        {
            var transferState = GetOrCreateBackupTransferState(stat.ScheduleId);
            if (transferState == null)
            {
                return;
            }
            
            var statValue = new TransferStatsValue()
            {
                InProgressCount = stat.InProgressCount,
                QueuedCount = stat.QueuedCount,
                FailedCount = stat.FailedCount,
                CompletedCount = stat.CompletedCount,
                CanceledCount = stat.CanceledCount,
                SuspendedCount = stat.SuspendedCount,
                InProgressBytes = stat.InProgressBytes,
                QueuedBytes = stat.QueuedBytes,
                FailedBytes = stat.FailedBytes,
                CompletedBytes = stat.CompletedBytes,
                CanceledBytes = stat.CanceledBytes,
                SuspendedBytes = stat.SuspendedBytes,
            };

            // The overall stats only accumulate here, so they rely on the clear done earlier in
            // InternalRefresh. The row alone is added, before the per-kind totals join it below.
            transferState.Stats.Add(statValue);
            
            // statValue becomes this row plus the kind's current totals, which then replace them.
            // Two Image rows with 3 and 4 completed leave PhotoStats at 7, starting from the zero
            // left by the clear.
            switch (stat.ContentType)
            {
                case ContentType.Image:
                    statValue.Add(transferState.PhotoStats);
                    transferState.PhotoStats.Update(statValue);
                    break;
                case ContentType.Video:
                    statValue.Add(transferState.VideoStats);
                    transferState.VideoStats.Update(statValue);
                    break;
                // None, Sidecar and Other are all counted under OtherStats.
                case ContentType.None:
                case ContentType.Sidecar:
                case ContentType.Other:
                    statValue.Add(transferState.OtherStats);
                    transferState.OtherStats.Update(statValue);
                    break;
                // An unrecognized content type throws, which stops the refresh partway through the
                // rows.
                default:
                    throw new ArgumentException($"Stats obtained for unknown ContentType = {stat.ContentType}");
            }
        }

        /// <summary>
        /// "ManualUpload" maps to the one-time state and is created on demand. Any other id is
        /// looked up, or built from its schedule record. It returns null for an empty id or a
        /// missing record, and emits Create only when it makes a new state.
        /// </summary>
        private IBackupTransferState GetOrCreateBackupTransferState(string scheduleId)
        {
            switch (scheduleId)
            {
                case "ManualUpload":
                    if (OneTimeBackupTransferState != null)
                    {
                        return OneTimeBackupTransferState;
                    }
                    // The one-time state is created outside the schedule lock.
                    OneTimeBackupTransferState = new BackupTransferState();
                    _backupStateChanged.OnNext(new BackupStateChange(ScheduleChangeType.Create, "ManualUpload"));
                    return OneTimeBackupTransferState;
                default:
                    if (string.IsNullOrEmpty(scheduleId))
                    {
                        return null;
                    }

                    lock(_scheduledBackupsLock)
                    {
                        if (ScheduledBackupTransferStates.TryGetValue(scheduleId, out var scheduledBackupTransferState))
                        {
                            return scheduledBackupTransferState;
                        }

                        // The record lookup happens under the lock, so two callers cannot both
                        // create a state for the same id.
                        var scheduleRecord = _schedulesManager.GetScheduleRecordById(scheduleId);
                        if (scheduleRecord == null)
                        {
                            return null;
                        }

                        // The new state starts with the error code stored on the schedule record.
                        scheduledBackupTransferState = new ScheduledBackupTransferState(scheduleRecord, scheduleRecord.ErrorCode);
                        ScheduledBackupTransferStates[scheduleId] = scheduledBackupTransferState;
                        _backupStateChanged.OnNext(new BackupStateChange(ScheduleChangeType.Create, scheduleId));
                        return scheduledBackupTransferState;
                    }
            }
        }

        /// <summary>
        /// Subtracts the state's stats from the global total before disposing it, so the totals
        /// drop by its share at once. Null, empty and untracked ids do nothing.
        /// </summary>
        private void RemoveBackupTransferState(string scheduleId)
        {
            switch (scheduleId)
            {
                case "ManualUpload":
                    if (OneTimeBackupTransferState != null)
                    {
                        this.Stats.Subtract(OneTimeBackupTransferState.Stats);
                        OneTimeBackupTransferState?.Dispose();
                        OneTimeBackupTransferState = null;
                        _backupStateChanged.OnNext(new BackupStateChange(ScheduleChangeType.Delete, "ManualUpload"));
                    }
                    break;
                default:
                    if (string.IsNullOrEmpty(scheduleId))
                    {
                        break;
                    }
                    
                    lock (_scheduledBackupsLock)
                    {
                        if (!ScheduledBackupTransferStates.TryGetValue(scheduleId, out var scheduledBackupTransferState))
                        {
                            break;
                        }
                        
                        this.Stats.Subtract(scheduledBackupTransferState.Stats);
                        scheduledBackupTransferState.Dispose();
                        ScheduledBackupTransferStates.Remove(scheduleId);
                        _backupStateChanged.OnNext(new BackupStateChange(ScheduleChangeType.Delete, scheduleId));
                        break;
                    }
            }
        }

        /// <summary>
        /// When disposing, it disposes the state-change subject, then always hands off to the base
        /// class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _backupStateChanged?.Dispose();
            }
  
            base.Dispose(disposing);
        }
    }
}
