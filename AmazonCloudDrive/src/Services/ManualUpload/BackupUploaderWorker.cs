/*
 * Uploads queued manual-upload and scheduled-backup records in a run loop. Each pass waits for the
 * loop event or the poll interval and blocks while the running event is unset. When records
 * remain, it builds an upload context and consumes its slots in parallel, with the queue count
 * read from customer or app settings. Each slot uploads under a token linked from the run loop's
 * token and a per-schedule source, so a suspended schedule's uploads can stop without stopping the
 * loop. Failures go through HandleUploadException, which picks the record's new status and may
 * flag the schedule or delete records. A half-hourly timer reports queue health metrics, and
 * uploads are skipped unless the cached aggregated worker state is Running.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.ManualUpload.UploadStrategy;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.Workers;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.ManualUpload
{
    /// <summary>
    /// Pause and Resume only publish intents; the loop itself is driven by the three wait handles
    /// below and by the cancellation token passed to RunLoop.
    /// </summary>
    public class BackupUploaderWorker : RunLoopWorker, IPausableWorker, IWorker, IRefreshableWorker, IManualUploadService, IDisposable
    {
        private readonly IAccountService _accountService;
        private readonly IBackupStorageService _backupStorageService;
        private readonly ICloudDriveChangesService _changesService;
        private readonly ICustomerSettings _customerSettings;
        private readonly IManualUploadDatabase _db;
        private readonly IAutoSaveDatabase _autoSaveDb;
        /// <summary>
        /// Auto-reset, so each Set wakes exactly one wait in RunLoop early instead of letting it
        /// sleep out PollInterval; set by Start, Interrupt, RetryIOSDeduped and token cancellation.
        /// </summary>
        private readonly AutoResetEvent _loopingEvent;
        private readonly IEventService _eventService;
        private readonly ILogger _logger;
        private readonly IFileSystem _fileSystem;
        private readonly ISchedulesManager _schedulesManager;
        private readonly IEnumerationService _enumerationService;
        private readonly INodeService _nodeService;
        private readonly Func<IManualUploadContext> _uploadContextFactory;
        private readonly IClock _clock;
        private readonly CompositeDisposable _scope;

        /// <summary>
        /// Serializes creating, cancelling and the dispose-and-clear pass over the per-schedule
        /// sources, so a source cannot be handed out while ConsumeContext is disposing the set.
        /// </summary>
        private readonly object _scheduleTokensLock = new object();
        /// <summary>
        /// One source per schedule id, created on demand and emptied at the start of every context,
        /// so a schedule cancelled during one context uploads again in the next.
        /// </summary>
        private readonly ConcurrentDictionary<string, CancellationTokenSource> _scheduleCancellationTokens = new ConcurrentDictionary<string, CancellationTokenSource>();


        #region State

        /*
         * This event is necessary to prevent a bug of a specific case scenario where we started uploading and then we cancel to much, and sometimes
         * the CancellationTokenSource can just wait forever on WaitForUploadToCompleted, the reason is for some reason the statemachine aggregated state is "Running", and since
         * we started to Upload slot items that reached ScheduleCancellationToken on linkedToken, we wait forever and cant stop, so this event is set in the loop
         */
        private readonly ManualResetEvent _transferring;


        /// <summary>
        /// Controls whether we are in running state or not, and turns sets event to run states. this is currently backup upload is using stateManager as well.
        /// </summary>
        private readonly ManualResetEvent _runningEvent;
        /// <summary>
        /// Successful uploads in the current context; slots run in parallel, so it is only changed
        /// through Interlocked.
        /// </summary>
        private long _currentTransferCompletedCount = 0L;
        /// <summary>
        /// Written by the state machine subscription and read by every Upload call to skip work
        /// when the aggregated state is not Running.
        /// </summary>
        private AggregatedWorkerState _globalState;

        #endregion state

        /// <summary>
        /// Non-null only while ConsumeContext runs, which lets Interrupt stop that context's
        /// enumeration.
        /// </summary>
        private IManualUploadContext _currentContext;

        public BackupUploaderWorker(IAccountService accountService,
            IBackupStorageService backupStorageService,
            ICloudDriveChangesService changesService,
            IAppSettings appSettings,
            IManualUploadDatabase manualUploadDatabase,
            IAutoSaveDatabase autoSaveDatabase,
            ILogger logger,
            IEventService eventService,
            TickTockTimer timer,
            ICustomerSettings customerSettings,
            IFileSystem fileSystem,
            ISchedulesManager schedulesManager,
            IEnumerationService enumerationService,
            INodeService nodeService,
            Func<IManualUploadContext> uploadContextFactory,
            IAppStatus appStatus,
            IClock clock) : base(appSettings, timer, logger)
        {
            // Each dependency is required; any null argument throws ArgumentNullException naming
            // it.
            if (accountService == null)
            {
                throw new ArgumentNullException(nameof(accountService));
            }

            if (backupStorageService == null)
            {
                throw new ArgumentNullException(nameof(backupStorageService));
            }

            if (changesService == null)
            {
                throw new ArgumentNullException(nameof(changesService));
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (manualUploadDatabase == null)
            {
                throw new ArgumentNullException(nameof(manualUploadDatabase));
            }
            
            if (autoSaveDatabase == null)
            {
                throw new ArgumentNullException(nameof(autoSaveDatabase));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }

            if (timer == null)
            {
                throw new ArgumentNullException(nameof(timer));
            }

            if (customerSettings == null)
            {
                throw new ArgumentNullException(nameof(customerSettings));
            }
            
            if (fileSystem == null)
            {
                throw new ArgumentNullException(nameof(fileSystem));
            }
            
            if (schedulesManager == null)
            {
                throw new ArgumentNullException(nameof(schedulesManager));
            }
            
            if (enumerationService == null)
            {
                throw new ArgumentNullException(nameof(enumerationService));
            }
            
            if (nodeService == null)
            {
                throw new ArgumentNullException(nameof(nodeService));
            }
            
            if (uploadContextFactory == null)
            {
                throw new ArgumentNullException(nameof(uploadContextFactory));
            }
            
            if (appStatus == null)
            {
                throw new ArgumentNullException(nameof(appStatus));
            }
            
            if (clock == null)
            {
                throw new ArgumentNullException(nameof(clock));
            }

            _accountService = accountService;
            _backupStorageService = backupStorageService;
            _changesService = changesService;
            _db = manualUploadDatabase;
            _autoSaveDb = autoSaveDatabase;
            _logger = logger;
            _eventService = eventService;
            _customerSettings = customerSettings;
            _fileSystem = fileSystem;
            _schedulesManager = schedulesManager;
            _enumerationService = enumerationService;
            _nodeService = nodeService;
            _uploadContextFactory = uploadContextFactory;
            _clock = clock;

            // Starts signaled so Stop does not block when no context has run yet; RunLoop resets
            // it before each context and ConsumeContext sets it again in its finally block.
            _transferring = new ManualResetEvent(true);
            // Starts unsignaled so the loop stays blocked until Start, Interrupt or cancellation
            // sets it.
            _runningEvent = new ManualResetEvent(false);
            _loopingEvent = new AutoResetEvent(false);
            _scope = new CompositeDisposable();

            // Ticks every 1800 seconds but reports at most once per UTC hour: with the last report
            // at 10:05 a tick at 10:35 returns early and one at 11:05 reports. A missing timestamp
            // becomes MinValue, so the first tick always reports.
            this.Timer.TickEvery(() => TimeSpan.FromSeconds(1800), date =>
            {
                var lastMeasurement = _db.LastRemainingFilesReported ?? DateTimeOffset.MinValue;

                var currentTime = date.ToUniversalTime();
                var prevTime = lastMeasurement.ToUniversalTime();
                if (currentTime.Date == prevTime.Date && currentTime.Hour == prevTime.Hour)
                {
                    return;
                }

                // Stats cover only records of the "ManualUpload" schedule id.
                TransferRemainingStats stats = _db.GetTransferRemainingStats(filterScheduleId: true, scheduleId: "ManualUpload");
                if (stats.TransferRemainingCount > 0)
                {
                    App.AddHealthMetric(HealthMetrics.Uploads.QueueCount, stats.TransferRemainingCount);
                    App.AddHealthMetric(HealthMetrics.Uploads.QueueBytes, stats.TransferRemainingBytes);
                }
                else
                {
                    App.AddHealthMetric(HealthMetrics.Uploads.QueueEmpty);
                }

                int remainingNodes = _db.GetReupdateNodesRemaining();
                if (remainingNodes > 0)
                {
                    App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.BackupTotalRemainingNodes, remainingNodes);
                }

                // Stored after reporting so later ticks in the same hour return early.
                _db.LastRemainingFilesReported = currentTime;
            });

            // The stream gives later changes only, so the state the machine is in now is taken first.
            this._globalState = appStatus.WorkersStateMachine.GlobalState;
            // The subscription lives in _scope and ends when the worker is disposed.
            appStatus.WorkersStateMachine.ObservableForPropertyValue(wsm => wsm.GlobalState)
                .Subscribe(state =>
                {
                    this._globalState = state;
                })
                .WithScope(_scope);

            // A suspended schedule has its cancellation source cancelled, so that schedule's
            // in-flight and later uploads in this context stop while others continue.
            _eventService.OfType<ScheduleSuspendedEvent>()
                .Subscribe(scheduleSuspendedEvent =>
                {
                    CancelScheduleItems(scheduleSuspendedEvent.ScheduleId);
                })
                .WithScope(_scope);
        }

        /// <summary>
        /// Read on every loop pass, so a changed setting applies from the next wait.
        /// </summary>
        public TimeSpan PollInterval => TimeSpan.FromSeconds(this.AppSettings.ManualUploadPollIntervalInSeconds);

        /// <summary>
        /// Stops the current context's enumeration, runs the caller's action, then sets both events
        /// so the loop runs a pass at once; the running event stays signaled afterwards because it
        /// is manual-reset.
        /// </summary>
        public Task<bool> Interrupt(Action intermediateAction = null)
        {
            _currentContext?.StopEnumerating();

            intermediateAction?.Invoke();
            
            _runningEvent.Set();
            _loopingEvent.Set();
            
            return Task.FromResult(true);
        }

        /// <summary>
        /// Publishes an intent and always reports success; the worker's own events are not touched.
        /// </summary>
        public Task<bool> Pause()
        {
            _eventService.Publish(new PauseAllBackupsIntent());
            return Task.FromResult(true);
        }

        /// <summary>
        /// Like Pause, only publishes the intent and always returns true.
        /// </summary>
        public Task<bool> Resume()
        {
            _eventService.Publish(new ResumeAllBackupsIntent());
            return Task.FromResult(true);
        }

        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.ManualUploader;

        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.ManualUploader;

        public override Action<Exception> UnhandledException { get; set; }

        /// <summary>
        /// Only after the base start succeeds: records left non-finalized are returned to waiting,
        /// both events are set so the first pass runs immediately, and the cached queue count is
        /// dropped so it is read fresh.
        /// </summary>
        public override async Task<bool> Start()
        {
            if (await base.Start().ConfigureAwait(false))
            {
                _db.ResetNonFinalizedToWaiting();
                _runningEvent.Set();
                _loopingEvent.Set();
                _queues = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enumeration cancellation is fired without awaiting, then the base stop runs before
        /// waiting on the transferring handle.
        /// </summary>
        public override async Task<bool> Stop()
        {
            _enumerationService.CancelManualUploadEnumeration().InBackground();
            await base.Stop().ConfigureAwait(false);

            // Blocks until ConsumeContext's finally block sets the handle, so the reset below runs
            // after the last context has finished its own cleanup.
            _transferring.WaitOne(); //there is no timeout validation here as we expect a graceful OperationCanceledException

            _db.ResetNonFinalizedToWaiting();
            _enumerationService.ManualUploadsIdleEvent.WaitOne(); //probably redundant, but just to be safe - ensure manual uploads enumeration is idle before clearing batch data
            return true;
        }

        public async Task<bool> RefreshCustomerSettings()
        {
            // The count is read from the old cache before it is cleared. Example: 4 queues
            // becoming 2 gives 4 <= 2 false, so ResetRunLoop runs; 2 becoming 4 returns true
            // without a reset.
            int currentQueues = GetQueues();
            _queues = null;
            // More queues or the same number take effect through GetQueues alone, as the run loop
            // reads it again. Fewer queues need the run loop reset.
            return currentQueues <= _customerSettings.UploadQueues || await ResetRunLoop().ConfigureAwait(false);
        }

        /// <summary>
        /// Lazily built cached delegate; null means the next GetQueues call builds a new one.
        /// </summary>
        private Func<int> _queues;

        public int GetQueues()
        {
            // With IgnoreCustomerSettingsUploadQueuesSetting on, the app value caps the customer
            // value (app 3, customer 5 gives 3); otherwise the customer value is used as is. The
            // delegate is handed to ParallelAsync as MaxDegreeOfParallelism, so it can be read
            // again during a context.
            return (_queues ?? (_queues = CacheHelper.CacheValue(() => AppSettings.IgnoreCustomerSettingsUploadQueuesSetting ? Math.Min(AppSettings.UploadQueues, _customerSettings.UploadQueues) : _customerSettings.UploadQueues, TimeSpan.FromSeconds(5))))();
        }

        /// <summary>
        /// Moves errored TransferRecords back to waiting state
        /// </summary>
        /// <param name="scheduleId"></param>
        public void RetryErrored(string scheduleId)
        {
            // A null schedule id throws before any database change.
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // Records of content type Other in any of these four states have their upload records
            // removed by path before the errored records are retried.
            const TransferStatus statuses = TransferStatus.Waiting | TransferStatus.Processing | TransferStatus.Retrying | TransferStatus.Errored;
            var errors = _db.GetAll(transferStatus: statuses, filterScheduleId: true, scheduleId: scheduleId, contentType: ContentType.Other);
            _db.DeleteUploadRecordsForPaths(errors.Select(r => r.Path), scheduleId: scheduleId);
            // Auto-save records are kept for the "ManualUpload" id and removed by the same paths
            // for every other schedule.
            if (scheduleId != "ManualUpload")
            {
                var autoSaveRecords = _autoSaveDb.GetAutoSaveRecordsByPath(errors.Select(r => r.Path), scheduleId);
                _autoSaveDb.DeleteAutoSaveRecords(autoSaveRecords);
            }

            _logger.Debug($"retrying errored upload records");
            // Returns how many rows moved back and the timestamp of the first, which seeds a new
            // batch below.
            int updatedRowCount = _db.RetryErroredRecords(out var firstItemTimestamp, scheduleId);
            App.AddBusinessMetric(BusinessMetrics.StatusClick, updatedRowCount, eventTag: "RetryUpload", pageName: "ManualUpload");
            // Only a manual upload that actually moved rows touches batch state: a new batch id
            // and start date when none is in progress, otherwise the running batch continues.
            if (scheduleId == "ManualUpload" && updatedRowCount > 0)
            {
                if (!_db.BatchInProgress)
                {
                    _logger.Information("Batch started");
                    _db.BatchId = Guid.NewGuid().ToString("n");
                    _db.LastBatchCanceled = false;
                    if (firstItemTimestamp != null)
                    {
                        _db.LastBatchStartDate = firstItemTimestamp.Value;
                    }
                }
                else
                {
                    _logger.Information("Batch resumed");
                }
            }
        }

        public void RetryIOSDeduped()
        {
            // The loop is woken only when at least one ignored record was put back; otherwise it
            // waits for its normal interval.
            int retriedIgnoredCount = _db.RetryIgnoredDueToPotentialConflictsWithiOSUploads();
            _logger.Information($"Retrying '{retriedIgnoredCount}' potentially deduped iOS conflicts");
            if (retriedIgnoredCount > 0)
            {
                _loopingEvent.Set();
            }
        }

        protected override async Task RunLoop(CancellationToken token)
        {
            // Cancellation sets both events, so neither wait below can block a stop.
            using (token.Register(() =>
            {
                // Cancel the Flush and Idle Methods.
                this._loopingEvent.Set();
            }))
            using (token.Register(() =>
            {
                // Unblock the run event so that we can exit.
                this._runningEvent.Set();
            }))
            {
                while (true)
                {
                    // Returns on a signal or after PollInterval, whichever comes first.
                    _loopingEvent.WaitOne(PollInterval);

                    // Blocks while the running event is unset; checked after the looping wait so a
                    // wake-up still respects the running state.
                    _runningEvent.WaitOne();

                    // Checked after both waits, because cancellation itself sets the events that
                    // release them.
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    // A zero count skips the pass without touching the transferring handle.
                    int remaining = _db.GetRemainingFilesAndFoldersCount(false, "ManualUpload");
                    if (remaining != 0)
                    {
                        // Reset before the context is created so a concurrent Stop waits for this
                        // context's cleanup.
                        _transferring.Reset();

                        // The context is disposed after consumption even when ConsumeContext
                        // throws.
                        using (var context = _uploadContextFactory())
                        {
                            await ConsumeContext(context, token).ConfigureAwait(false);
                        }
                    }
                }
            }
        }

        private async Task ConsumeContext(IManualUploadContext context, CancellationToken token)
        {
            bool errorOccurred = false;
            bool canceled = false;

            // Sources from the previous context, including cancelled ones, are disposed and
            // dropped so every schedule starts this context uncancelled.
            lock (_scheduleTokensLock)
            {
                //dispose pending schedule cancellation tokens
                _scheduleCancellationTokens.ForEach(pair => pair.Value.Dispose());
                _scheduleCancellationTokens.Clear();
            }

            try
            {
                // Zeroes the counter for this context; the finally block reads and zeroes it
                // again.
                Interlocked.Exchange(ref _currentTransferCompletedCount, 0L);
                _currentContext = context;
                _eventService.Publish(new UploadStartEvent {});
                _db.CleanupBackupAndUploadsTable();
                var tasks = Task.WhenAll(_accountService.UpdateAccountInfo(), _changesService.GetLatestChanges());
                // Both calls run concurrently; cancelling the token ends the wait with
                // OperationCanceledException, caught below.
                await tasks.WaitAsync(token).ConfigureAwait(false);

                // Keeps the machine awake only while slots are being uploaded.
                using (new PreventSleep("Uploading to Amazon Drive"))
                {
                    // Each slot from the context goes to Upload, with parallelism taken from
                    // GetQueues and stopping tied to the loop token.
                    await ParallelAsync.ForEach(context,
                        new ParallelAsyncOptions
                        {
                            MaxDegreeOfParallelism = GetQueues,
                            CancellationToken = token
                        },
                        Upload,
                        UnhandledException).ConfigureAwait(false);
                }
            }
            // Note - in the case of an upload cancellation to allow graceful termination caused by scheduled backup settings update, we would not get 
            // an OperationCanceledException and will reset the proper records in the Finally block
            catch (OperationCanceledException)
            {
                // Cancellation is reported through the stopped event rather than as an error.
                canceled = true;
            }
            catch (Exception ex)
            {
                // Any other failure goes to the worker's UnhandledException handler and is flagged
                // in the stopped event.
                errorOccurred = true;
                UnhandledException(ex);
            }
            finally
            {
                // Cleared first so Interrupt stops touching this context once cleanup starts.
                _currentContext = null;
                // Reset any non-finalized records back to waiting in-case anything happened while we were uploading.
                _db.ResetNonFinalizedToWaiting(scheduleId: null);

                // Read and zeroed together so each completed transfer is reported once.
                long transferCount = Interlocked.Exchange(ref _currentTransferCompletedCount, 0L);
                if (transferCount > 0L)
                {
                    App.AddBusinessMetric(BusinessMetrics.ManualUploadComplete, transferCount);
                }

                int remaining = _db.GetRemainingFilesAndFoldersCount(filterScheduleId: true, scheduleId: "ManualUpload");
                // The batch ends only when no manual-upload records remain and no enumeration
                // could add more.
                if (remaining == 0 && !_enumerationService.IsManualUploadsEnumerating)
                {
                    _db.BatchId = null;
                    _logger.Information("Batch finished");
                }
                
                _eventService.Publish(new UploadStoppedEvent { RemainingCount = remaining, ErrorOccured = errorOccurred, Canceled = canceled});
                _logger.Information("Files Uploaded {transferCount}, Files Remaining {remainingCount}", transferCount, remaining);
                // Set last so Stop resumes only after records, metrics and events for this context
                // are done.
                _transferring.Set();
            }
        }

        private async Task Upload(Slot slot, CancellationToken cancellationToken)
        {
            // Uploads that arrive while the aggregated state is not Running return without
            // touching the record.
            if (this._globalState != AggregatedWorkerState.Running)
            {
                return;
            }

            using (slot)
            {
                var record = slot.Record;
                // the from will only return none finalized, sometimes an upload will be copied to the slot and marked as "Processing" by
                // the call to GetNextUpload, without this check it would still get uploaded, 
                // Cancel the slot because eventually the worker will be coming to an end and an idle event will be set
                
                if (record.Status != TransferStatus.Processing)
                {
                    return;
                }

                // Either the schedule's source or the run loop token cancels the upload.
                var scheduleCancellationToken = GetScheduleCancellationToken(record.ScheduleId);
                var combinedToken = CancellationTokenSource.CreateLinkedTokenSource(scheduleCancellationToken.Token, cancellationToken)
                    .Token;
                // A source cancelled before this slot started throws here, before any upload work
                // or metric.
                combinedToken.ThrowIfCancellationRequested();
                _logger.Information($"Upload started: {slot.ToString()}");

                try
                {
                    App.AddHealthMetric(HealthMetrics.UploadFunnel.FileProcess);
                    
                    var uploadResult = await _backupStorageService.Upload(record, combinedToken).ConfigureAwait(false);

                    // The result's own status is stored, including failures reported without an
                    // exception.
                    this._db.UpdateStatus(
                        record,
                        uploadResult.Status,
                        DateTimeOffset.Now,
                        uploadResult.Error,
                        uploadResult.RetryReason,
                        uploadResult.Node);

                    // include PreUploadCheckFailed as it resulted in server space consumption
                    if (uploadResult.Error == default(TransferError) || uploadResult.Error == TransferError.PreUploadCheckFailed)
                    {
                        Interlocked.Increment(ref _currentTransferCompletedCount);
                    }
                }
                catch (Exception ex)
                {
                    // Cancellation is counted as abandoned before the shared handler decides the
                    // record's new state.
                    if (ex is OperationCanceledException)
                    {
                        App.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.UploadAbandoned, TransferError.Canceled);
                    }
                    // The combined token goes along so a cancelled upload skips status handling.
                    await this.HandleUploadException(record, ex, combinedToken).ConfigureAwait(false);
                }
            }
        }

        private CancellationTokenSource GetScheduleCancellationToken(string scheduleId)
        {
            lock (_scheduleTokensLock)
            {
                // Creates the source on first request for a schedule id; later requests in the
                // same context get the same instance until ConsumeContext clears the set.
                return _scheduleCancellationTokens.GetOrAdd(scheduleId, s => new CancellationTokenSource());
            }
        }

        /// <summary>
        /// Can be called before any upload of the schedule has started: the source is created
        /// already cancelled, so that schedule's slots in this context throw at their first check.
        /// </summary>
        public void CancelScheduleItems(string scheduleId)
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // Monitor locks are re-entrant, so the nested lock taken inside
            // GetScheduleCancellationToken does not block this thread.
            lock (_scheduleTokensLock)
            {
                GetScheduleCancellationToken(scheduleId).Cancel();
            }
        }


        private async Task HandleUploadException(UploadRecord record, Exception e, CancellationToken cancellationToken)
        {
            // With the token cancelled the exception propagates and no status is written here;
            // ConsumeContext's reset of non-finalized records handles the record afterwards.
            cancellationToken.ThrowIfCancellationRequested();

            var logMessage = new StringBuilder();
            LogEventLevel logLevel = LogEventLevel.Error;
            var errorCode = e.ToTransferError();
            // Status is derived from the error code, and the branches below may overwrite the
            // status, the code, or return before either is written.
            var status = errorCode.ToTransferStatus();
            RetryReason retryReason = e.ToRetryReason(errorCode);
            bool isScheduledBackup = record.IsAutoSave();
            IScheduleRecord scheduleRecord;
            AutoSaveRecord autoSaveRecord;

            // Branch order matters: cancellation is checked first, and the local-id branch applies
            // only when the database reset succeeds.
            if (e is OperationCanceledException)
            {
                logMessage.Append($"Upload Cancelled: {record.ToString()}");
                logLevel = LogEventLevel.Warning;
            }
            else if (NeedsToResetLocalId(e) && _db.ResetLocalId(record))
            {
                logMessage.Append($"Upload Failed: {record.ToString()} | Reason: {e.GetType().Name} | Need to retry with a new local-id");
                // Cleared on the in-memory record too, so the status write below does not bring
                // the old local id back.
                record.LocalId = null;
                record.LocalIdCreated = null;
            }
            else if (errorCode == TransferError.ParentNodeUnavailable)
            {
                logMessage.Append($"Upload Failed: {record.ToString()} | Reason: {TransferError.ParentNodeUnavailable.ToString()}");
                try
                {
                    // Only a destination confirmed unavailable over the network makes the record
                    // Errored; otherwise the changes are refreshed so a newly known parent can be
                    // found on retry.
                    if (!String.IsNullOrEmpty(record.DestinationNodeId) && await _nodeService.IsNodeUnavailable(record.DestinationNodeId, NodeSource.Network).ConfigureAwait(false))
                    {
                        status = TransferStatus.Errored;
                        // Turn off backup and change the backup error
                        if (isScheduledBackup && ((scheduleRecord = _schedulesManager.GetScheduleRecordById(record.ScheduleId)) != null) && (scheduleRecord.ErrorCode != ScheduleError.DestinationNodeNotAvailable))
                        {
                            _schedulesManager.SaveScheduleRecord(scheduleRecord, ScheduleError.DestinationNodeNotAvailable);
                            _db.SuspendUploadsForSchedule(record.ScheduleId);
                        }
                    }
                    else
                    {
                        await _changesService.GetLatestChanges().ConfigureAwait(false);
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
                catch (Exception)
                {
                }
            }
            else if (errorCode.IsFileOrFolderMissingError())
            {
                logMessage.Append($"Upload Failed {record.ToString()} | Reason: MissingFromFileSystem");
                if (isScheduledBackup)
                {
                    // A missing root of the record's path means the volume itself is gone, so the
                    // schedule is flagged as a missing external drive.
                    string path = _fileSystem.GetPathRoot(record.Path);
                    if (!_fileSystem.Exists(path))
                    {
                        logMessage.Append($" | Volume Detached: {path} | Schedule Backup Error: {ScheduleError.ExternalDriveMissing.ToString()}");
                        if ((scheduleRecord = _schedulesManager.GetScheduleRecordById(record.ScheduleId)) != null)
                        {
                            _schedulesManager.SaveScheduleRecord(scheduleRecord, ScheduleError.ExternalDriveMissing);
                        }
                    }
                    else if (record.UploadType == UploadType.PhotosImport && _fileSystem.Exists(record.Path))
                    {
                        errorCode = TransferError.PhotoLibraryEditedContentNotFound;
                    }
                    else if ((autoSaveRecord = _autoSaveDb.GetAutoSaveRecordByLocalPath(record.Path, record.ScheduleId)) != null)
                    {
                        // This is a updated file that was not found locally, but could also have been ( deleted, moved or renamed )
                        // We need to empty autoSaveDatabase on that record manually since the uploaded file is pretty useless now, since its not
                        // uploaded as a COMPLETED nor with versioning or anything... so lets remove it...
                        // ERROR CASE: Renamed / Moved / Deleted
                        // Resolution: Remove Record from Database, this way If this scheduled file comes back ( was moved back... ) Or something... we still will miss it
                        // but that would be obscure case scenario or us a customer moving things back and forth... less feasible...
                        logMessage.Append($" | Removing Record From Database");
                        // Deleting both records and returning without a status write means the
                        // path is treated as new if a file appears there again.
                        _autoSaveDb.DeleteAutoSaveRecord(autoSaveRecord);
                        _db.DeleteUploadRecord(record); // We also need to delete the upload record so we will reupload if a different file was created in the system with the same name
                        return;
                    }
                }
            }
            else if (errorCode == TransferError.FileConflict && record.TargetType == TargetType.Folder)
            {
                // The name conflict error is set only when the conflicting folder is the
                // schedule's root folder, compared case-insensitively; nested folders are just
                // logged.
                if ((scheduleRecord = _schedulesManager.GetScheduleRecordById(record.ScheduleId)) != null)
                {
                    if (record.Path.Equals(scheduleRecord.LocalPath, StringComparison.OrdinalIgnoreCase))
                    {
                        logMessage.Append($"Upload Failed: {record.ToString()} | Reason: RootFolderNameConflict | {e.GetType().Name}");
                        _schedulesManager.SaveScheduleRecord(scheduleRecord, ScheduleError.NameConflict);
                    }
                    else
                    {
                        logMessage.Append($"Upload Failed: {record.ToString()} | Reason: {e.GetType().Name}");
                    }
                }
            }
            else
            {
                logMessage.Append($"Upload Failed: {record.ToString()} | Reason: {e.GetType().Name}");
            }

            // Appended for every branch that reaches this point, so each log line carries the
            // final code and status.
            logMessage.Append($" | ErrorCode: {errorCode} | IsScheduledBackup: {isScheduledBackup} | New Upload Status: {status}");

            _logger.Write(logLevel, logMessage.ToString());
            // Waiting records go through ResetToWaiting with the error and retry reason; any other
            // status is written directly.
            if (status == TransferStatus.Waiting)
            {
                _db.ResetToWaiting(record, _clock.Now, errorCode, retryReason);
            }
            else
            {
                _db.UpdateStatus(record, status, _clock.Now, errorCode, retryReason);
            }
        }

        /// <summary>
        /// True for the resumable-upload failures, a pending-node abort, or an HTTP error typed
        /// ID_ALREADY_EXISTS; other exception types make the cast null, so the last check is false.
        /// </summary>
        private static bool NeedsToResetLocalId(Exception e)
        {
            return e is ResumableFileFailedException ||
                   e is ResumableFileAbortedException ||
                   e is ResumableFileFailedForUnknownReasonException ||
                   e is PendingNodeAbortRetryException ||
                   (e as AmazonHttpResponseException)?.ErrorType == "ID_ALREADY_EXISTS";
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposing the scope ends the state machine and schedule-suspended subscriptions along
        /// with the wait handles.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                _loopingEvent?.Dispose();
                _scope?.Dispose();

                _transferring?.Dispose();
                _runningEvent?.Dispose();
            }
        }
    }
}
