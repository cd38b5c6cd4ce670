/*
 * Runs a background loop that scans backup folders on request. Scan requests come from callers,
 * file-system and enumeration watchers, device arrival, a periodic timer and a start-up check for
 * photo-library permission errors. Each request is validated by ProcessScanRequest, stored in a
 * priority queue guarded by a lock on the queue itself, and the loop is woken through an
 * AutoResetEvent. RunLoop takes the head request once its DequeueDate has passed (deep scans also
 * need non-business hours), validates it again in RunScan and hands it to the enumeration service
 * as a quick or deep scan. Watchers are subscribed only when the base Start succeeds, and Stop
 * disposes the timer before stopping the base loop and the watchers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using Serilog;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive.Services.Schedules
{
    /// <summary>
    /// Acts both as the worker that drains the queue and as the service other code calls to add
    /// scans; the queue and the wake event are shared between calling threads and the run-loop
    /// thread.
    /// </summary>
    public class BackupScannerWorker : RunLoopWorker, IBackupScannerService, IDisposable
    {
        /// <summary>
        /// Orders queued requests by scan type in the enum's own order, then by DequeueDate, then
        /// by the record's LastScanTime. Two quick scans due at the same moment are therefore
        /// ranked by which folder was scanned longer ago.
        /// </summary>
        private static readonly IComparer<BackupScanRequest> ScanRequestComparer = new ExpressionComparer<BackupScanRequest>((req1, req2) =>
        {
            if (req1.BackupScanType != req2.BackupScanType)
            {
                return req1.BackupScanType.CompareTo(req2.BackupScanType);
            }

            if (req1.DequeueDate != req2.DequeueDate)
            {
                return req1.DequeueDate.CompareTo(req2.DequeueDate);
            }

            return req1.Record.LastScanTime.CompareTo(req2.Record.LastScanTime);
        });

        /// <summary>
        /// Every read and write of this queue happens inside lock (_scanRequests); Peek, Enqueue,
        /// TryDequeue and the duplicate check all depend on that.
        /// </summary>
        private readonly IPriorityQueue<BackupScanRequest> _scanRequests;
        private readonly IEventService _eventService;
        private readonly ISchedulesManager _schedulesManager;
        private readonly IManualUploadDatabase _manualUploadDatabase;
        private readonly IManualUploadService _manualUploadService;
        private readonly INodeService _nodeService;
        private readonly IFileSystem _fileSystem;
        private readonly IEnvironment _environment;
        /// <summary>
        /// Auto-reset, so one Set wakes the loop once. The loop also wakes on its own after
        /// PollInterval, which is how a future DequeueDate is eventually noticed.
        /// </summary>
        private readonly AutoResetEvent _event;
        private readonly IExternalDriveService _externalDriveService;
        private readonly IBackupPathMapper _backupPathMapper;
        private readonly IBackupWatcherService _backupWatcherService;
        private readonly IEnumerationService _enumerationService;
        private readonly IObservableHardwareChangeWatcherFactory _observableHardwareChangeWatcherFactory;
        private readonly ICustomerSettings _customerSettings;
        private readonly IClock _clock;
        private readonly IWorkersStateMachine _wsm;

        private IDisposable? _periodicScanCheckTimer;
        /// <summary>
        /// Holds the request being scanned between dequeue and the end of RunLoopTask, and is null
        /// at all other times.
        /// </summary>
        private BackupScanRequest? _currentRequest;
        private IObservableHardwareChangeWatcher? _hardwareChangeWatcher;
        private IDisposable? _backupWatcherServiceSubscription;
        private IDisposable? _backupWatcherServiceErrorSubscription;
        private IDisposable? _enumerationServiceRequeueSubscription;

        /// <summary>
        /// Validates a request before it is queued. It runs the same drive, destination and
        /// local-folder checks as a scan start, so a broken schedule gets its error saved and is
        /// never queued.
        /// </summary>
        public void RequestScan(BackupScanRequest backupScanRequest)
        {
            if (backupScanRequest == null)
            {
                throw new ArgumentNullException(nameof(backupScanRequest));
            }

            Logger.Information($"Requesting Backup Scan: {backupScanRequest}");

            lock (_scanRequests)
            {
                // Duplicates are judged by BackupScanRequest.Equals. When a periodic tick asks
                // again for a folder that is still waiting, the second request is dropped.
                if (_scanRequests.Any(backupScanRequest.Equals))
                {
                    Logger.Information($"Ignoring Backup Scan Request: {backupScanRequest} | Reason: AlreadyQueued");
                    return;
                }

                // Blocks on the async check while holding the queue lock. Other callers of
                // RequestScan, HasRequestsToTrigger and the dequeue all wait until the check
                // finishes.
                var scheduleError = ProcessScanRequest(backupScanRequest).Result;
                if (scheduleError == ScheduleError.None)
                {
                    _scanRequests.Enqueue(backupScanRequest);

                    // Need to do this after we enqueue to make sure we have an indication the scan is queued.
                    backupScanRequest.ScanRequestState = ScanRequestState.Queued;
                    _eventService.Publish(new ScheduleBackupRequestQueueEvent {ScanRequest = backupScanRequest});
                }
                else
                {
                    // A failed check returns without setting the event; the error code was already
                    // saved by ProcessScanRequest.
                    return;
                }
            } // lock (_scanRequests)

            // We intentionally set _event when _scanRequests lock is released to avoid Event's inner lock and _scanRequests lock.
            // Otherwise, other thread can wake when holding Event's inner lock, and wait for _scanRequests lock in RequestScan.
            _event.Set();
        }

        // Direct scan & upload: skip scanning queue
        public async Task CreateAndScanDefaultBackup([NotNull] string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // Maps the local path to the cloud path segments the destination will be found or
            // created under.
            var suggestedCloudPathSegments = _backupPathMapper.GetSuggestedCloudPathSegmentsForLocalPath(path);
            var destinationNode = await _backupPathMapper
                .GetOrCreateBackupDestination(suggestedCloudPathSegments, throwOnFailure: true).ConfigureAwait(false);
            // Deduplication is None when the content filter is Everything; otherwise it follows
            // the onboarding dedupe setting. For example, a photos-only filter with the setting
            // checked yields PhotosAndVideos.
            var backupRecord = new ScheduleRecord
            {
                LocalPath = path,
                ContentFilter = AppSettings.DefaultOnboardingContentFilter,
                DestinationNodeId = destinationNode?.NodeId,
                Interval = new BackupItemInterval() {Option = AppSettings.DefaultPostOnboardingIntervalOption}.ConvertToIntervalExpression()?.ToString(),
                DeduplicateOptions = AppSettings.DefaultOnboardingContentFilter == ContentFilter.Everything
                    ? DeduplicateOptions.None
                    : AppSettings.DefaultOnboardingDedupeChecked 
                        ? DeduplicateOptions.PhotosAndVideos
                        : DeduplicateOptions.None
            };
            // A scan is requested only when the record was saved. The request still goes through
            // RequestScan, so it is validated, queued and run by the loop like any other.
            var result = _schedulesManager.SaveScheduleRecord(backupRecord);
            if (result)
            {
                // DeferUploads false passes no deferred upload time to QuickScan, so files found
                // are not held back for the interval.
                RequestScan(new BackupScanRequest(backupRecord, BackupScanType.QuickScan) { DeferUploads = false });
            }
        }

        /// <summary>
        /// Same record as CreateAndScanDefaultBackup, but every folder added this way lands under
        /// the single per-machine destination.
        /// </summary>
        public async Task CreateAndScanBackup([NotNull] string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // The destination is a fixed two-segment path: a Backup folder, then the current
            // machine name.
            var destinationNode = await _backupPathMapper
                .GetOrCreateBackupDestination(["Backup", _environment.MachineName], throwOnFailure: true).ConfigureAwait(false);
            var backupRecord = new ScheduleRecord
            {
                LocalPath = path,
                ContentFilter = AppSettings.DefaultOnboardingContentFilter,
                DestinationNodeId = destinationNode?.NodeId,
                Interval = new BackupItemInterval() {Option = AppSettings.DefaultPostOnboardingIntervalOption}.ConvertToIntervalExpression()?.ToString(),
                DeduplicateOptions = AppSettings.DefaultOnboardingContentFilter == ContentFilter.Everything
                ? DeduplicateOptions.None
                : AppSettings.DefaultOnboardingDedupeChecked
                    ? DeduplicateOptions.PhotosAndVideos
                    : DeduplicateOptions.None
            };
            var result = _schedulesManager.SaveScheduleRecord(backupRecord);
            if (result)
            {
                // A quick scan with uploads not deferred, queued through the normal validation
                // path.
                RequestScan(new BackupScanRequest(backupRecord, BackupScanType.QuickScan) { DeferUploads = false });
            }
        }

        /// <summary>
        /// Every dependency is checked for null before any field is assigned, so a partially built
        /// worker is never left behind.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public BackupScannerWorker(IEventService eventService,
                                    ISchedulesManager schedulesManager,
                                    IManualUploadDatabase manualUploadDatabase,
                                    IManualUploadService manualUploadService,
                                    INodeService nodeService,
                                    IAppSettings appSettings,
                                    IFileSystem fileSystem,
                                    IEnvironment environment,
                                    TickTockTimer timer,
                                    ILogger logger,
                                    IExternalDriveService externalDriveService,
                                    IBackupPathMapper backupPathMapper,
                                    IBackupWatcherService backupWatcherService,
                                    IEnumerationService enumerationService,
                                    IObservableHardwareChangeWatcherFactory observableHardwareChangeWatcherFactory,
                                    ICustomerSettings customerSettings,
                                    IClock clock,
                                    IWorkersStateMachine wsm) : base(appSettings, timer, logger)
        {
            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }

            if (schedulesManager == null)
            {
                throw new ArgumentNullException(nameof(schedulesManager));
            }

            if (manualUploadDatabase == null)
            {
                throw new ArgumentNullException(nameof(manualUploadDatabase));
            }

            if (manualUploadService == null)
            {
                throw new ArgumentNullException(nameof(manualUploadService));
            }

            if (nodeService == null)
            {
                throw new ArgumentNullException(nameof(nodeService));
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (fileSystem == null)
            {
                throw new ArgumentNullException(nameof(fileSystem));
            }

            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            if (timer == null)
            {
                throw new ArgumentNullException(nameof(timer));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (externalDriveService == null)
            {
                throw new ArgumentNullException(nameof(externalDriveService));
            }

            if (backupPathMapper == null)
            {
                throw new ArgumentNullException(nameof(backupPathMapper));
            }

            if (backupWatcherService == null)
            {
                throw new ArgumentNullException(nameof(backupWatcherService));
            }

            if (enumerationService == null)
            {
                throw new ArgumentNullException(nameof(enumerationService));
            }

            if (observableHardwareChangeWatcherFactory == null)
            {
                throw new ArgumentNullException(nameof(observableHardwareChangeWatcherFactory));
            }

            if (customerSettings == null)
            {
                throw new ArgumentNullException(nameof(customerSettings));
            }

            if (clock == null)
            {
                throw new ArgumentNullException(nameof(clock));
            }

            if (wsm == null)
            {
                throw new ArgumentNullException(nameof(wsm));
            }

            _eventService = eventService;
            _schedulesManager = schedulesManager;
            _manualUploadDatabase = manualUploadDatabase;
            _manualUploadService = manualUploadService;
            _fileSystem = fileSystem;
            _environment = environment;
            _nodeService = nodeService;
            _externalDriveService = externalDriveService;
            _backupPathMapper = backupPathMapper;
            _backupWatcherService = backupWatcherService;
            _enumerationService = enumerationService;
            _observableHardwareChangeWatcherFactory = observableHardwareChangeWatcherFactory;
            _customerSettings = customerSettings;
            _clock = clock;
            _wsm = wsm;

            // The comparer defines the order in which the run loop takes requests.
            _scanRequests = new PriorityQueue<BackupScanRequest>(ScanRequestComparer);
            // Starts unsignalled; the first wake-up comes from SubscribeWatchers, a RequestScan or
            // the poll timeout.
            _event = new AutoResetEvent(false);
        }

        #region ILoopWorker
        [ExcludeFromCodeCoverage]
        public TimeSpan PollInterval => TimeSpan.FromSeconds(AppSettings.AutoSaveSchedulePollIntervalInSeconds);
        [ExcludeFromCodeCoverage]
        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.ScheduleService;
        [ExcludeFromCodeCoverage]
        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.ScheduleService;
        [ExcludeFromCodeCoverage]
        public override Action<Exception> UnhandledException { get; set; }
        #endregion

        /// <summary>
        /// Wires external sources into the worker. File changes go to the enumeration service,
        /// watcher errors and device changes update schedules, and enumeration requeue signals come
        /// back in through RequestScan.
        /// </summary>
        private void SubscribeWatchers()
        {
            _backupWatcherServiceSubscription = _backupWatcherService.BackupChangedSubject.Subscribe(HandleFileEvent);
            _backupWatcherServiceErrorSubscription = _backupWatcherService.WatcherOnErrorSubject.Subscribe(HandleWatcherError);
            _hardwareChangeWatcher = _observableHardwareChangeWatcherFactory.CreateWatcher();
            // The hardware subscriptions are not stored separately; UnsubscribeWatchers and
            // Dispose tear them down by disposing the watcher itself.
            _hardwareChangeWatcher?.DeviceArrival.Subscribe(HandleDeviceArrival);
            _hardwareChangeWatcher?.DeviceRemoval.Subscribe(HandleDeviceRemoval);
            _enumerationServiceRequeueSubscription = _enumerationService.OnNeedsRequeue.Subscribe(RequestScan);
            // Wakes the loop so requests queued before the subscriptions existed are looked at at
            // once.
            _event.Set();
        }

        /// <summary>
        /// Each subscription is disposed and nulled, so calling this twice is harmless.
        /// </summary>
        private void UnsubscribeWatchers()
        {
            _backupWatcherServiceSubscription?.Dispose();
            _backupWatcherServiceSubscription = null;
            _backupWatcherServiceErrorSubscription?.Dispose();
            _backupWatcherServiceErrorSubscription = null;
            _hardwareChangeWatcher?.Dispose();
            _hardwareChangeWatcher = null;
            _enumerationServiceRequeueSubscription?.Dispose();
            _enumerationServiceRequeueSubscription = null;
        }

        /// <summary>
        /// Null changes are ignored; other changes are forwarded with their path, target type and
        /// owning backup record.
        /// </summary>
        private void HandleFileEvent(BackupWatcherChange? backupWatcherChange)
        {
            if (backupWatcherChange == null)
            {
                return;
            }

            _enumerationService.ProcessFileEvent(backupWatcherChange.FileSystemPath, backupWatcherChange.TargetType, backupWatcherChange.BackupRecord);
        }

        /// <summary>
        /// Watcher errors are only recorded for paths that match a known schedule; the error code
        /// is saved onto that schedule.
        /// </summary>
        private void HandleWatcherError(BackupWatcherError backupWatcherError)
        {
            var scheduleRecord = _schedulesManager.GetScheduleRecordByPath(backupWatcherError.Path);
            if (scheduleRecord == null)
            {
                return;
            }

            _schedulesManager.SaveScheduleRecord(scheduleRecord, backupWatcherError.ErrorCode);
        }

        /// <summary>
        /// Only arrivals that report a drive identifier are handled. If the previous details also
        /// carried one, the stored details are updated before the schedules for the new identifier
        /// are listed.
        /// </summary>
        private void HandleDeviceArrival(ObservableHardwareChangeWatcherArgs args)
        {
            if (string.IsNullOrEmpty(args.NewDetails?.ExternalDriveIdentifier))
            {
                return;
            }

            if (!string.IsNullOrEmpty(args.OldDetails?.ExternalDriveIdentifier))
            {
                _schedulesManager.UpdateExternalDriveDetails(args.OldDetails.ExternalDriveIdentifier, args.NewDetails);
            }

            // A drive that is both read-only and external has its details added against the
            // arrival path.
            if (args.NewDetails.IsReadOnly && args.NewDetails.IsExternal)
            {
                _schedulesManager.AddExternalDriveDetails(args.NewDetails, args.Path);
            }

            // Schedules are matched by drive identifier, not by path, so a drive that comes back
            // under a new letter still finds its backups.
            var externalBackups = _schedulesManager.ListSchedules(driveIdentifier: args.NewDetails?.ExternalDriveIdentifier);
            if (!externalBackups.Any())
            {
                // No backups on this drive means it is unknown, so the auto-connect window is
                // offered when the customer setting allows it.
                if (_customerSettings.EnableAutoConnect && args.NewDetails != null)
                {
                    _eventService.Publish(new ShowAutoConnectWindowIntent(args.NewDetails));
                }
            }

            foreach (var externalBackup in externalBackups)
            {
                _backupWatcherService.AddFileSystemWatcherForPath(externalBackup.LocalPath);
                // Each backup on the returned drive gets its watcher back and a quick scan.
                // ForceScan is on only for schedules the user has not paused, and it is what
                // resumes their suspended uploads in RunScan.
                RequestScan(new BackupScanRequest(externalBackup, BackupScanType.QuickScan) { ForceScan = !externalBackup.IsPaused });
            }
        }

        /// <summary>
        /// Matches backups by an ordinal prefix test of LocalPath against the removed path. Because
        /// the query is lazy, ListSchedules runs again each time it is enumerated, including inside
        /// the background task.
        /// </summary>
        private void HandleDeviceRemoval(ObservableHardwareChangeWatcherArgs args)
        {
            if (string.IsNullOrEmpty(args.Path))
            {
                return;
            }

            // Drive details cached for this path are expired, so later lookups do not report a
            // drive that is gone.
            _fileSystem.ExpireDriveDetails(args.Path);

            var backupsOnExternalDrive = _schedulesManager.ListSchedules()
                .Where(s => s.LocalPath.StartsWith(args.Path, StringComparison.Ordinal));

            if (!backupsOnExternalDrive.Any())
            {
                if (_customerSettings.EnableAutoConnect && args.Path != null)
                {
                    // GetPathRoot turns a path such as E:\Photos into E:\, and the trim leaves E:,
                    // which identifies the window to hide.
                    var externalDriveRoot = Path.GetPathRoot(args.Path)!.TrimEnd('\\');
                    _eventService.Publish(new HideAutoConnectWindowIntent(externalDriveRoot));
                }
            }

            foreach (var backup in backupsOnExternalDrive)
            {
                // The missing-drive error is saved and the watcher removed before the uploads are
                // suspended, so the scanner treats these backups as unavailable even before the
                // uploader has been interrupted.
                _schedulesManager.SaveScheduleRecord(backup, ScheduleError.ExternalDriveMissing);

                // Removing the watcher stops file events from a path that no longer exists.
                _backupWatcherService.RemoveFileSystemWatcherForPath(backup.LocalPath);

                // Publishing Modify lets listeners refresh the schedule and show the new
                // ExternalDriveMissing error.
                _eventService.Publish(new ScheduleChangedEvent(backup, ScheduleChangeType.Modify));
            }

            // We run this as a different Task because we're ok with it (potentially) running in parallel with itself
            // and doing this on the main thread is bad. We can also detach because the calls internally wait for
            // the various worker states to be correct. We potentially need to interrupt the file upload worker and
            // this allows us to do that after having already marked the drive missing, suspending the schedules' uploads
            // once the uploader is paused, without making the main thread wait. The schedules' own pause (the user's)
            // is left as it is, so that HandleDeviceArrival resumes them when the drive comes back.
            Task.Run(() => _wsm.Interrupt<BackupUploaderWorker>(
                PauseSource.SystemPaused,
                () =>
                {
                    foreach (var backup in backupsOnExternalDrive)
                    {
                        // Runs as the interrupt callback, so uploads for each schedule on the
                        // drive are suspended while the uploader is paused.
                        _manualUploadDatabase.SuspendUploadsForSchedule(backup.ScheduleId);
                    }
                })).ObserveFaults();
        }

        /// <summary>
        /// The periodic timer and the photo-permission rescan are set up whether or not the base
        /// start succeeded; only the watcher subscriptions depend on the result.
        /// </summary>
        public override async Task<bool> Start()
        {
            var result = await base.Start().ConfigureAwait(false);
            if (result)
            {
                SubscribeWatchers();
            }

            // The interval is a delegate, so each tick reads BackupScannerCheckIntervalInHours
            // again and a changed setting applies without a restart.
            _periodicScanCheckTimer = Timer.TickEvery(
                () => TimeSpan.FromHours(AppSettings.BackupScannerCheckIntervalInHours),
                RequestPeriodicScans,
                UnhandledException);

            // Requeues quick scans for schedules whose uploads failed for lack of photo-library
            // permission, so they are retried after a restart.
            RequestScanOfPhotoLibraryOnPermissionsError();
            return result;
        }

        /// <summary>
        /// Requests a quick scan when the last one is at least BackupScanIntervalInHours old, and a
        /// deep scan likewise for the deep interval. With a 24-hour interval and a tick at 12:00, a
        /// folder last scanned at 11:00 the day before qualifies. One record can get both kinds in
        /// the same tick.
        /// </summary>
        private void RequestPeriodicScans(DateTimeOffset dateTimeOffset)
        {
            var quickScanTime = dateTimeOffset.Subtract(TimeSpan.FromHours(AppSettings.BackupScanIntervalInHours));
            var deepScanTime = dateTimeOffset.Subtract(TimeSpan.FromHours(AppSettings.BackupDeepScanIntervalInHours));

            var backupRecords = _schedulesManager.ListSchedules();
            foreach (var record in backupRecords)
            {
                if (record.LastScanTime <= quickScanTime)
                {
                    RequestScan(new BackupScanRequest(record, BackupScanType.QuickScan));
                }

                if (record.LastDeepScanTime <= deepScanTime)
                {
                    RequestScan(new BackupScanRequest(record, BackupScanType.DeepScan));
                }
            }
        }

        private void RequestScanOfPhotoLibraryOnPermissionsError()
        {
            // MinValue as the start date takes every errored upload with this error, whatever its
            // age.
            IReadOnlyCollection<UploadRecord> uploadRecords = _manualUploadDatabase
                .GetAll(DateTimeOffset.MinValue,
                    transferStatus: TransferStatus.Errored,
                    transferError: TransferError.NeedsPhotoLibraryPermissions);
            // Several uploads from one schedule yield several identical requests; RequestScan
            // keeps only the first.
            foreach (var uploadRecord in uploadRecords)
            {
                var scheduleRecord = _schedulesManager.GetScheduleRecordById(uploadRecord.ScheduleId);
                // Uploads whose schedule no longer exists are skipped.
                if (scheduleRecord != null)
                {
                    RequestScan(new BackupScanRequest(scheduleRecord, BackupScanType.QuickScan));
                }
            }
        }

        /// <summary>
        /// The timer is disposed first, so no periodic tick can queue scans while the loop is
        /// stopping. The watchers go last, after the base stop has completed.
        /// </summary>
        public override async Task<bool> Stop()
        {
            _periodicScanCheckTimer?.Dispose();
            _periodicScanCheckTimer = null;

            await base.Stop().ConfigureAwait(false);
            UnsubscribeWatchers();
            return true;
        }

        /// <summary>
        /// Cancellation sets the event through the registration, so a WaitOne in progress returns
        /// at once. The token is then seen at the top of the next pass.
        /// </summary>
        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            using (cancellationToken.Register(() => _event.Set()))
            {
                while (true)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // When nothing is due, the loop sleeps until RequestScan or SubscribeWatchers
                    // sets the event, or until PollInterval passes.
                    if (!HasRequestsToTrigger())
                    {
                        _event.WaitOne(PollInterval);
                    }
                    else
                    {
                        // Exactly one request is processed per pass; due-checks are repeated
                        // before each one.
                        await RunLoopTask(cancellationToken).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Only the head of the queue is checked. A head that is not yet due, such as a deep scan
        /// during business hours, holds back every request ranked behind it.
        /// </summary>
        private bool HasRequestsToTrigger()
        {
            lock (_scanRequests)
            {
                var request = _scanRequests.Peek();
                // An empty queue gives a null head, which matches no case and falls through to
                // false.
                switch (request?.BackupScanType)
                {
                    case BackupScanType.QuickScan:
                        return _clock.Now >= request.DequeueDate;
                    case BackupScanType.DeepScan:
                        // Deep scans wait for non-business hours as well as their DequeueDate.
                        return _clock.IsNonBusinessHours()
                            && _clock.Now >= request.DequeueDate;
                }
            }

            return false;
        }

        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "API rule states execute, catch exception, log. Hence the warning suppression")]
        private async Task RunLoopTask(CancellationToken cancellationToken = default(CancellationToken))
        {
            bool errored = false;
            bool canceled = false;

            try
            {
                lock (_scanRequests)
                {
                    // The dequeue takes the lock again because another thread may have emptied the
                    // queue since HasRequestsToTrigger looked at it.
                    if (!_scanRequests.TryDequeue(out _currentRequest))
                    {
                        return;
                    }
                }

                // The state changes outside the lock; the published event tells listeners the
                // request has left the queue.
                _currentRequest!.ScanRequestState = ScanRequestState.Dequeued;
                _eventService.Publish(new ScheduleBackupRequestQueueEvent {ScanRequest = _currentRequest});

                await RunScan(_currentRequest!, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is reported as Canceled rather than passed to UnhandledException.
                canceled = true;
            }
            catch (Exception e)
            {
                errored = true;
                // Any other failure is passed to the worker's UnhandledException handler and
                // reported with ErrorOccured set.
                UnhandledException(e);
            }
            finally
            {
                _currentRequest = null;
                _eventService.Publish(new ScheduleStoppedEvent {ErrorOccured = errored, Canceled = canceled});
            }
        }

        // Return ScheduleError.ExternalDriveMissing if external drive is not available.
        // Return ScheduleError.DestinationNodeNotAvailable if destination node is not available.
        // Return ScheduleError.LocalFolderNotFound if local folder is not found.
        private async Task<ScheduleError> ProcessScanRequest(BackupScanRequest request)
        {
            string scanType = request.BackupScanType.ToString();
            Logger.Debug($"Enqueue/Dequeue Processing Backup: {request.Record} | ScanType: {scanType}");

            var externalDriveMissing = false;
            if (!string.IsNullOrEmpty(request.Record.DriveIdentifier))
            {
                // The first tuple item is the drive's current path or null when the drive is
                // absent; the second says whether it moved. A moved drive has its new path stored.
                // A null tuple is also read as missing, because infoTuple?.Item1 is then null.
                var infoTuple = _externalDriveService.HasExternalDriveChanged(request.Record.DriveIdentifier, request.Record.LocalPath);
                if (infoTuple?.Item2 == true)
                {
                    _schedulesManager.UpdateExternalDrivePath(request.Record, infoTuple.Item1);
                }

                externalDriveMissing = infoTuple?.Item1 == null;
            }

            if (string.IsNullOrEmpty(request.Record.DestinationNodeId))
            {
                // Records without a destination id try to resolve one first; if it is still empty
                // afterwards, the destination check below fails.
                await request.Record.LoadDestinationNode(_backupPathMapper).ConfigureAwait(false);
            }

            var errorCode = ScheduleError.None;
            // The checks are ranked: a missing drive hides the other two, and a missing
            // destination hides a missing local folder.
            if (externalDriveMissing)
            {
                errorCode = ScheduleError.ExternalDriveMissing;
            }
            // If user deleted destination node (folder) from cloud, processing enqueued request should fail.
            // Note. We need to setup destination-node-missing-error BEFORE local-folder-missing-error
            //       because destination node can be still deleted after local folder is recovered.
            else if (string.IsNullOrEmpty(request.Record.DestinationNodeId) ||
                     (_nodeService != null && await _nodeService.IsNodeDeleted(request.Record.DestinationNodeId).ConfigureAwait(false)))
            {
                errorCode = ScheduleError.DestinationNodeNotAvailable;
            }
            else if (!_fileSystem.Exists(request.Record.LocalPath))
            {
                errorCode = ScheduleError.LocalFolderNotFound;
            }

            switch (errorCode)
            {
                case ScheduleError.ExternalDriveMissing:
                case ScheduleError.DestinationNodeNotAvailable:
                case ScheduleError.LocalFolderNotFound:
                case ScheduleError.SourceNodeNotAvailable:
                    Logger.Debug($"{scanType} Failed ProcessScanRequest: {request.Record}");
                    // A failing schedule loses its watcher, so no file events arrive for it until
                    // a later successful scan adds it back.
                    _backupWatcherService.RemoveFileSystemWatcherForPath(request.Record.LocalPath);

                    // We also need to interrupt the uploader worker to let changes propagate, e.g. unmarking things as
                    // scanning, which is used to render upload state if there is no schedule error.
                    await _wsm.Interrupt<BackupUploaderWorker>(
                        PauseSource.SystemPaused,
                        () => _manualUploadDatabase.SuspendUploadsForSchedule(request.Record.ScheduleId)
                    ).ConfigureAwait(false);
                    break;
            }

            _schedulesManager.SaveScheduleRecord(request.Record, errorCode);
            return errorCode;
        }

        /// <summary>
        /// Runs a dequeued request: clears any earlier cancellation, revalidates, restores the
        /// watcher, optionally forces uploads back on, runs the scan and saves the new scan times
        /// unless the record was cancelled during the scan.
        /// </summary>
        private async Task RunScan(BackupScanRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var schedulesManager = _schedulesManager;
            var now = _clock.Now;

            string scanType = request.BackupScanType.ToString();
            Logger.Debug($"PreScanning Backup: {request.Record} | ScanType: {scanType}");

            var cancellationTokenSource = request.Record.Token;
            // A cancellation left on the record from an earlier run would otherwise make the scan
            // stop at once, so it is reset before anything else.
            if (cancellationTokenSource.IsCancellationRequested)
            {
                request.Record.ResetCancellation();
            }

            // Revalidation is needed because the drive, the cloud folder or the local folder may
            // have changed while the request waited.
            var scheduleError = await ProcessScanRequest(request);
            if (scheduleError != ScheduleError.None)
            {
                return;
            }

            var newRecord = (IMutableScheduleRecord)request.Record;
            // Each successful start re-adds the watcher, which undoes the removal done by a failed
            // check or a drive removal.
            _backupWatcherService.AddFileSystemWatcherForPath(request.Record.LocalPath);

            // manual uploads need to be forced to work
            if (request.ForceScan)
            {
                // Forcing clears the user pause both on the record and through the schedules
                // manager. Suspended uploads are then resumed and errored or unfinished uploads
                // are retried.
                if (newRecord.IsPaused)
                {
                    newRecord.IsPaused = false;
                    schedulesManager.UpdateSchedulePauseState(newRecord, false);
                }
                _manualUploadDatabase.ResumeUploadsForSchedule(request.Record.ScheduleId);
                _manualUploadService.RetryErrored(request.Record.ScheduleId);
                _manualUploadDatabase.RetryNonCompletedRecords(out _, request.Record.ScheduleId);
            }

            switch (request.BackupScanType)
            {
                case BackupScanType.QuickScan:
                    // The scan times are set on the record before scanning. When the scan is
                    // cancelled they are not saved, but the record object in memory still carries
                    // them.
                    newRecord.LastScanTime = now;
                    newRecord.LastEnumerationTime = now;
                    DateTimeOffset? nextUploadDateDateTimeOffset = null;
                    if (request.DeferUploads)
                    {
                        // Uploads found by the scan are held until the schedule's stored deferred
                        // time. A stored time already in the past is replaced by the next interval
                        // time from now.
                        nextUploadDateDateTimeOffset = _manualUploadDatabase.GetUploadTimeForDeferredUploads(request.Record.ScheduleId);

                        // If the database returns null, this comparison is false, so the upload
                        // time stays null.
                        if (nextUploadDateDateTimeOffset < now)
                        {
                            // if no upload date is set then apply the current default interval value setting
                            nextUploadDateDateTimeOffset = request.Record!.GetNextUploadTime(now);
                        }
                    }

                    await _enumerationService.QuickScan(request.Record, nextUploadDateDateTimeOffset).ConfigureAwait(false);
                    break;

                case BackupScanType.DeepScan:
                    // Deep scans update only LastDeepScanTime, so a quick scan due at the same
                    // time is still requested by the timer.
                    newRecord.LastDeepScanTime = now;
                    await _enumerationService.DeepScan(request.Record).ConfigureAwait(false);
                    break;

                default:
                    // Only the two scan types shown are handled; any other value fails the request
                    // and surfaces through RunLoopTask as an error.
                    throw new ArgumentOutOfRangeException("Unhandled ScanType: " + scanType);
            }

            // Save (or don't) the Schedule's status, depending if we were cancelled
            if (request.Record.Token.IsCancellationRequested)
            {
                Logger.Debug($"{scanType} Cancelled: {request.Record}");
            }
            else
            {
                schedulesManager.SaveScheduleRecord(newRecord);
                Logger.Debug($"{scanType} Complete: {request.Record}");
            }
        }

        /// <summary>
        /// Disposes the event, the timer, the hardware watcher and the two backup-watcher
        /// subscriptions. The enumeration requeue subscription is released only by
        /// UnsubscribeWatchers.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _event?.Dispose();
                _periodicScanCheckTimer?.Dispose();
                _hardwareChangeWatcher?.Dispose();
                _backupWatcherServiceSubscription?.Dispose();
                _backupWatcherServiceErrorSubscription?.Dispose();
            }
        }
    }
}
