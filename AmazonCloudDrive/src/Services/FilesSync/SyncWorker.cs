/*
 * Runs the sync loop that moves queued file operations through to completion. Operations reported
 * by the watcher service are dropped if already resolved or if they clash with an operation in the
 * running pass; otherwise they are persisted, which wakes the loop through `_event`. Each pass of
 * `RunLoop` asks the database how much is left to transfer, opens a sync context, and runs its
 * runnable operations in parallel, capped by `GetQueues`. `IsSyncing` and `_currentSyncContext`
 * are set only for the length of a pass. `Stop`, `Pause` and `Interrupt` all wait for `IsSyncing`
 * to clear, then reset unfinished records to waiting so a later pass picks them up again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using JetBrains.Annotations;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncResolver;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.Workers;
using Splat;
using Serilog;
using SQLite;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.Services.FilesSync;

[RunContext(Mode = AppMode.Sync, Frequency = RunFrequency.Always)]
public class SyncWorker : RunLoopWorker, IPausableWorker, ISyncEngine, IDisposable
{
    /// <summary>
    /// Set at the start of a pass and cleared in its finally block, so it is null between passes.
    /// It is read from the watcher callback on another thread, so that callback takes a local copy
    /// before using it.
    /// </summary>
    [CanBeNull]
    private volatile ISyncContext _currentSyncContext;
    private readonly IFilesSyncDatabase _db;
    /// <summary>
    /// Auto-reset, so one `WaitOne` consumes a signal. Several `Set` calls made before the loop
    /// waits collapse into a single wakeup, not one pass each.
    /// </summary>
    private readonly AutoResetEvent _event;

    private readonly IEventService _eventService;
    private readonly IPerformanceEventService _performanceEventService;
    private readonly ICustomerSettings _customerSettings;

    private readonly IResolver _resolver;
    /// <summary>
    /// Emits once after each operation's `Run` returns. `MonitorTransfer` merges it in so the queue
    /// timeout restarts on completions as well as on progress.
    /// </summary>
    private readonly Subject<Unit> _operationFinished;

    public SyncWorker(IAppSettings appSettings, TickTockTimer timer, ILogger logger, ISyncWatcherService syncWatcherService, IFilesSyncDatabase db, IEventService eventService, ICustomerSettings customerSettings, IPerformanceEventService performanceEventService, IResolver resolver)
        : base(appSettings, timer, logger)
    {
        if (appSettings is null)
        {
            throw new ArgumentNullException(nameof(appSettings), "[NullGuard] appSettings is null.");
        }

        if (timer is null)
        {
            throw new ArgumentNullException(nameof(timer), "[NullGuard] timer is null.");
        }

        if (logger is null)
        {
            throw new ArgumentNullException(nameof(logger), "[NullGuard] logger is null.");
        }

        if (syncWatcherService is null)
        {
            throw new ArgumentNullException(nameof(syncWatcherService), "[NullGuard] syncWatcherService is null.");
        }

        if (db is null)
        {
            throw new ArgumentNullException(nameof(db), "[NullGuard] db is null.");
        }

        if (eventService is null)
        {
            throw new ArgumentNullException(nameof(eventService), "[NullGuard] eventService is null.");
        }

        if (customerSettings is null)
        {
            throw new ArgumentNullException(nameof(customerSettings), "[NullGuard] customerSettings is null.");
        }

        if (performanceEventService is null)
        {
            throw new ArgumentNullException(nameof(performanceEventService), "[NullGuard] performanceEventService is null.");
        }

        if (resolver is null)
        {
            throw new ArgumentNullException(nameof(resolver), "[NullGuard] resolver is null.");
        }

        _event = new AutoResetEvent(false);
        _db = db;
        _eventService = eventService;
        _performanceEventService = performanceEventService;
        _resolver = resolver;
        _currentSyncContext = null;
        _operationFinished = new Subject<Unit>();
        _customerSettings = customerSettings;

        // The lambda reads `UnhandledException` when an error arrives, not now. This matters
        // because the property is assigned after construction and is still null at this point.
        syncWatcherService.OperationFound
            .Subscribe(OnOperationFound, e => UnhandledException(e));
    }

    public override Action<Exception> UnhandledException { get; set; }
    public TimeSpan PollInterval => TimeSpan.FromSeconds(AppSettings.SyncPollIntervalInSeconds);

    public bool IsSyncing { get; private set; }

    public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.Sync;
    public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.Sync;

    public override async Task<bool> Start()
    {
        // Timers, the initial reset and the wakeup are set up only if the base start succeeded;
        // otherwise this returns false with nothing changed.
        bool success = await base.Start().ConfigureAwait(false);

        if (success)
        {
            StartMetricTimer();
            // Folders and the root roll up their children's statuses for the badges and the popup.
            _folderStatusTimerSubscription?.Dispose();
            _folderStatusTimerSubscription = Timer.TickEvery(() => TimeSpan.FromSeconds(AppSettings.FolderStatusUpdateIntervalInSeconds), _ => { _db.UpdateFolderStatuses(); _db.UpdateRootFolderStatus(); });
            // Records left unfinished by an earlier run are returned to waiting. Setting the event
            // then makes the first pass start right away instead of after a full `PollInterval`.
            _db.ResetNonFinalizedToWaiting();
            _event.Set();
            // Clearing the cached reader makes the next `GetQueues` call build a fresh one.
            _queues = null;
            _customerSettings.PreviouslyEnabledSync = true;

            return true;
        }

        return false;
    }

    public override async Task<bool> Stop()
    {
        await base.Stop().ConfigureAwait(false);

        _metricTimerSubscription?.Dispose();
        _metricTimerSubscription = null;
        _folderStatusTimerSubscription?.Dispose();

        // Polls every 200 ms until the running pass's finally block clears `IsSyncing`. The wait
        // has no upper bound, so `Stop` returns only after the current pass ends.
        while (IsSyncing)
        {
            await Task.Delay(200).ConfigureAwait(false);
        }

        _db.ResetNonFinalizedToWaiting();

        return true;
    }

    /// <summary>
    /// Stops only the run loop, leaving the timers alone, waits for the pass to end, resets
    /// unfinished records, then restarts through `Start`. The result is false if either the stop or
    /// the restart fails.
    /// </summary>
    public async Task<bool> Interrupt(Action intermediateAction = null)
    {
        bool success = await StopRunLoop().ConfigureAwait(false);
        if (!success)
        {
            return false;
        }

        while (IsSyncing)
        {
            await Task.Delay(200).ConfigureAwait(false);
        }

        _db.ResetNonFinalizedToWaiting();

        success = await Start().ConfigureAwait(false);

        return success;
    }

    /// <summary>
    /// Same as `Interrupt` but does not restart. The metric and folder-status timers keep ticking
    /// while paused.
    /// </summary>
    public async Task<bool> Pause()
    {
        bool success = await StopRunLoop().ConfigureAwait(false);
        if (!success)
        {
            return false;
        }

        while (IsSyncing)
        {
            await Task.Delay(200).ConfigureAwait(false);
        }

        _db.ResetNonFinalizedToWaiting();

        return true;
    }

    public Task<bool> Resume()
    {
        return Start()
               ?? throw new InvalidOperationException(
                   "[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.FilesSync.SyncWorker::Resume()' is null.");
    }

    private Func<int> _queues;

    /// <summary>
    /// The setting is wrapped in a five-second cache. The method group is handed to
    /// `ParallelAsyncOptions`, so a change to `SyncMaxQueues` can take effect during a pass, not
    /// only at the next one.
    /// </summary>
    public int GetQueues()
    {
        return (_queues ??= CacheHelper.CacheValue(() => AppSettings.SyncMaxQueues, TimeSpan.FromSeconds(5)))();
    }

    /// <summary>
    /// Called for each operation the watcher finds. Every exception is caught here, so a bad
    /// operation costs a health metric and never ends the subscription.
    /// </summary>
    private void OnOperationFound(Operation op)
    {
        try
        {
            if (_resolver.IsResolved(op))
            {
                try
                {
                    // An operation the resolver already considers done is completed and discarded.
                    // An access error while completing it is ignored.
                    op.Complete(true, out _);
                }
                catch (UnauthorizedAccessException)
                {
                }

                return;
            }

            ISyncContext currentSyncContext = _currentSyncContext;
            // An operation that conflicts with one in the current pass is dropped. When no pass is
            // running, the context is null and this check is skipped.
            if (currentSyncContext is not null && currentSyncContext.IsInConflictWithRunningOperation(op, true))
            {
                return;
            }

            // Operations needing async persistence are handed to an async void method, so this
            // callback returns without waiting for them.
            if (op is IRequiresAsyncPersist)
            {
                OnPersistAsyncOperations(op);
                return;
            }

            // The loop is woken only when `Persist` reports true.
            if (op.Persist())
            {
                StartSync();
            }
        }
        catch (UnauthorizedAccessException)
        {
            // The record is marked errored with an access error and `RetryReason.Error`.
            _db.UpdateStatus(op.FileRecord, SyncStatus.Errored, DateTimeOffset.Now, TransferError.UnauthorizedAccess, RetryReason.Error);
        }
        catch (UniqueConstraintViolationException e)
        {
            // The operation is offered the violation first. Only when it does not handle it is the
            // violation counted as a crash, tagged with the exception type name.
            if (!op.HandleUniqueConstraintViolation(e))
            {
                App.AddHealthMetricWithDimensions(HealthMetrics.CrashOperation.Found, 1, new Dictionary<Enum, object> { { Pivots.Info.Name, e.GetType().Name } });
            }
        }
        catch (Exception e)
        {
            App.AddHealthMetricWithDimensions(HealthMetrics.CrashOperation.Found, 1, new Dictionary<Enum, object> { { Pivots.Info.Name, e.GetType().Name } });
        }
    }

    /// <summary>
    /// Being async void, no caller can observe an exception from here, so every exception is caught
    /// inside, mirroring the handling in `OnOperationFound`.
    /// </summary>
    private async void OnPersistAsyncOperations(Operation op)
    {
        try
        {
            var asyncOp = (IRequiresAsyncPersist)op;
            bool found = await asyncOp.PersistAsync().ConfigureAwait(false);
            if (found)
            {
                StartSync();
            }
        }
        catch (UnauthorizedAccessException)
        {
            _db.UpdateStatus(op.FileRecord, SyncStatus.Errored, DateTimeOffset.Now, TransferError.UnauthorizedAccess, RetryReason.Error);
        }
        catch (UniqueConstraintViolationException e)
        {
            if (!op.HandleUniqueConstraintViolation(e))
            {
                App.AddHealthMetricWithDimensions(HealthMetrics.CrashOperation.PersistAsync, 1, new Dictionary<Enum, object> { { Pivots.Info.Name, e.GetType().Name } });
            }
        }
        catch (Exception e)
        {
            App.AddHealthMetricWithDimensions(HealthMetrics.CrashOperation.PersistAsync, 1, new Dictionary<Enum, object> { { Pivots.Info.Name, e.GetType().Name } });
        }
    }

    public void StartSync()
    {
        _event.Set();
    }

    private IDisposable _metricTimerSubscription;
    private IDisposable _folderStatusTimerSubscription;

    /// <summary>
    /// The timeout fires when neither a `FileTransferProgressEvent` nor a finished operation is
    /// seen within `SyncEngineQueueTimeoutInSeconds`; for example, at 300 a stall of five minutes
    /// is counted. A timeout is only recorded as metrics. The returned subscription lasts for one
    /// pass.
    /// </summary>
    private IDisposable MonitorTransfer()
    {
        return _performanceEventService
               .OfType<FileTransferProgressEvent>()
               .Select(x => Unit.Default) // if progress reported, then not timed-out
               .Merge(_operationFinished) // if operation finished, then not timed-out
               .Timeout(TimeSpan.FromSeconds(AppSettings.SyncEngineQueueTimeoutInSeconds))
               .SubscribeOnError(e =>
               {
                   if (e is TimeoutException)
                   {
                       App.AddHealthMetric(HealthMetrics.Timeout.SyncQueueTimeout, 1);
                       App.AddBusinessMetric(BusinessMetrics.SyncQueueTimeout, 1);
                   }
               });
    }

    protected override async Task RunLoop(CancellationToken cancellationToken)
    {
        // Cancellation sets the event so `WaitOne` returns at once, rather than after up to a full
        // `PollInterval`, and the loop can see the token and leave.
        using (cancellationToken.Register(() => _event.Set()))
        {
            while (true)
            {
                // Checked on every iteration. When the sync folder is gone, a disable intent is
                // published, but this loop keeps running.
                if (!Directory.Exists(_customerSettings.SyncPath))
                {
                    _eventService.Publish(new DisableSyncIntent(ToggleSyncSource.FromSyncFolderChangeEvent));
                }

                // Returns on `StartSync`, `Start` or cancellation, or else after the poll
                // interval; for example, with `SyncPollIntervalInSeconds` at 60 an idle worker
                // still re-checks once a minute.
                _event.WaitOne(PollInterval);

                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                TransferRemainingStats stats = _db.GetTransferRemainingStats();

                // With nothing queued, no context, sleep guard or timeout monitor is created.
                if (stats.TransferRemainingCount == 0)
                {
                    continue;
                }

                bool errorOccured = false;
                bool canceled = false;

                // These three are disposed in reverse order after the finally block has run, so
                // the context is still alive when `SyncStoppedEvent` is published.
                using (MonitorTransfer())
                using (new PreventSleep("Syncing with Amazon Drive"))
                using (ISyncContext context = Locator.Current.GetService<ISyncContext>())
                {
                    try
                    {
                        // Published so `OnOperationFound` can reject operations that clash with
                        // this pass.
                        _currentSyncContext = context;
                        IsSyncing = true;

                        _eventService.Publish(new SyncStartEvent());
                        // Runs before fetching runnable operations, so records left unfinished by
                        // an earlier pass are offered again.
                        _db.ResetNonFinalizedToWaiting();

                        var ro = context.GetRunnableOperations();

                        var options = new ParallelAsyncOptions { MaxDegreeOfParallelism = GetQueues, CancellationToken = cancellationToken };
                        // Each runnable operation goes through `Run`. Errors thrown inside
                        // individual operations are passed to `UnhandledException` by the helper.
                        await ParallelAsync.ForEach<RunnableOperation>(ro, options, Run, UnhandledException)
                                           .ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is reported as canceled, not as an error. Any other
                        // exception sets `errorOccured` and is forwarded.
                        canceled = true;
                    }
                    catch (Exception e)
                    {
                        errorOccured = true;
                        UnhandledException(e);
                    }
                    finally
                    {
                        // Clearing `IsSyncing` releases the waits in `Stop`, `Pause` and
                        // `Interrupt`. The final reset leaves no record stuck in an unfinished
                        // state.
                        IsSyncing = false;
                        _currentSyncContext = null;
                        _db.ResetNonFinalizedToWaiting();
                        _eventService.Publish(new SyncStoppedEvent { ErrorOccured = errorOccured, Canceled = canceled });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Null entries are skipped. An operation whose status carries `DidNotRun` or `Failed` is set
    /// back to waiting with the current time. The finished signal is sent only after `op.Run`
    /// returns, not when it throws.
    /// </summary>
    private async Task Run(RunnableOperation runnable, CancellationToken token)
    {
        if (runnable is null)
        {
            return;
        }

        Operation op = runnable.Operation;
        ISyncContext context = runnable.Context;

        Logger.Debug("run operation {op}", op);

        OperationStatus status = await op.Run(context, token).ConfigureAwait(false);
        if (status.HasFlag(OperationStatus.DidNotRun) || status.HasFlag(OperationStatus.Failed))
        {
            _db.SetWaiting(op.FileRecord, DateTimeOffset.Now);
        }

        _operationFinished.OnNext(Unit.Default);

        Logger.Debug("finished operation {op} (status: {status})", op, status);
    }

    private void StartMetricTimer()
    {
        // Ticks every 30 seconds but reports at most once per UTC clock hour. For example, with
        // the last report at 14:05 UTC, a tick at 14:35 the same day is skipped and one at 15:05
        // reports. A null last-report time becomes `MinValue`, so the first tick reports.
        _metricTimerSubscription = Timer.TickEvery(() => TimeSpan.FromSeconds(30), (date) =>
                                                                                   {
                                                                                       // Let's send once per hour
                                                                                       DateTimeOffset lastSent = (_db.LastRemainingFilesReported ?? DateTimeOffset.MinValue).ToUniversalTime();
                                                                                       DateTimeOffset currentTick = date.ToUniversalTime();
                                                                                       if (currentTick.Date == lastSent.Date && currentTick.Hour == lastSent.Hour)
                                                                                       {
                                                                                           return;
                                                                                       }

                                                                                       TransferRemainingStats stats = _db.GetTransferRemainingStats();

                                                                                       // A non-empty queue reports its count and bytes,
                                                                                       // plus pending re-uploads when there are any. An
                                                                                       // empty queue reports a single empty marker.
                                                                                       if (stats.TransferRemainingCount > 0)
                                                                                       {
                                                                                           App.AddHealthMetric(HealthMetrics.SyncEngine.QueueCount, stats.TransferRemainingCount);
                                                                                           App.AddHealthMetric(HealthMetrics.SyncEngine.QueueBytes, stats.TransferRemainingBytes);

                                                                                           int reuploadRemaining = _db.GetReuploadRemaining();
                                                                                           if (reuploadRemaining > 0)
                                                                                           {
                                                                                               App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.SyncTotalRemainingNodes, reuploadRemaining);
                                                                                           }
                                                                                       }
                                                                                       else
                                                                                       {
                                                                                           App.AddHealthMetric(HealthMetrics.SyncEngine.QueueEmpty, 1);
                                                                                       }

                                                                                       // Stored after either branch, so an empty queue also
                                                                                       // counts as this hour's report.
                                                                                       _db.LastRemainingFilesReported = currentTick;
                                                                                   });
    }
#nullable enable
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only managed resources are released: the wait handle, both timer subscriptions and the
    /// subject. Clearing the context makes later watcher callbacks skip the conflict check.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _currentSyncContext = null;

            _event?.Dispose();
            _metricTimerSubscription?.Dispose();
            _folderStatusTimerSubscription?.Dispose();
            _operationFinished?.Dispose();
        }
    }
}
