/*
 * Tracks a set of background workers and drives them through start, stop, pause, resume, interrupt
 * and refresh, keeping one observable state object per tracked worker in WorkerStates and an
 * aggregate GlobalState for the UI. Single-worker operations resolve the worker through GetWorker,
 * mark its state Transitioning, call the worker, then write the final state or roll back to a
 * fallback saved beforehand. Two locks cooperate: _statesLock guards only reads and writes of
 * WorkerStates, while the _opsLock semaphore serializes the worker calls themselves across
 * SafeRun, the bulk methods and the health checks. Detector, cloud-drive, settings and timer
 * events feed these same operations, and worker crashes loop back through OnWorkerCrashed to
 * restart the worker or the whole app.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.Workers;
using Amazon.Auth.Map;
using Autofac;
using Autofac.Core.Registration;
using DynamicData.Binding;
using DynamicData;
using NullGuard;
using ReactiveUI;
using Serilog;
using Splat;
using ILogger = Serilog.ILogger;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive.Infrastructure.State.Workers
{
    /// <summary>
    /// A State Machine that manages IWorker
    /// All the methods in this class are thread-safe as we enforce a single thread access to critical section
    /// through the use of a lock
    /// Handling of Exceptions - Each stateMachine method assumes that the underlying IWorker methods return false in case of errors
    /// rather than throwing exception.
    /// So no exceptions are handled in side these functions
    /// Usage:
    /// Step-1: Implement IWorker in the concrete class you want to manage
    /// Step-2: Add an instance of Worker to the WorkersStateMachine using AddAndStart(worker) - This will start the Worker
    /// Step-3: When you receive an event/ or a method call, call Stop(TWorker)/Start(TWorker) based on specific event.
    /// </summary>
    public sealed class WorkersStateMachine : ReactiveLiteObject, IWorkersStateMachine
    {
        /// <summary>
        /// Receives the elapsed-time metrics that PauseAll, ResumeAll, StopAll and RefreshAll
        /// publish with a success or failure pivot.
        /// </summary>
        private readonly Amazon.CloudDrive.Services.IHealthMetricService _healthMetricsService;

        /// <summary>
        /// Supplies the crash-restart limit and its time window, the health-check interval and the
        /// experiment key read by ForceDisableSyncTask.
        /// </summary>
        private readonly IAppSettings _appSettings;
        
        /// <summary>
        /// Asked for the treatment of the migration experiment each time ForceDisableSyncTask runs,
        /// so a changed treatment takes effect on the next trigger.
        /// </summary>
        private readonly IRemoteExperimentHelper _remoteExperiment;
        
        /// <summary>
        /// Time source for crash report times, the crash window start and the durations of the bulk
        /// operations.
        /// </summary>
        private readonly IClock _clock;

        /// <summary>
        /// Resolved only when a worker crashes too often, at which point the whole app is restarted
        /// instead of the worker.
        /// </summary>
        private readonly LateBound<IAppRestart> _appRestart;

        private readonly ILogger _logger;

        /// <summary>
        /// Holds the composite subscription returned by WireEvents; disposing it in Dispose
        /// detaches every detector, event and settings handler added to that scope.
        /// </summary>
        [AllowNull]
        private readonly IDisposable _eventsSubscription;

        /// <summary>
        /// A lock to handle multiple operations being done on states
        /// so that only 1 mutable operation is done on states at any given time
        /// </summary>
        private readonly SemaphoreSlim _opsLock;

        /// <summary>
        /// Used only to publish the migration intent from ForceDisableSyncTask.
        /// </summary>
        private readonly IEventService _eventService;

        /// <summary>
        /// A lock ensuring excluded access to the worker state containers
        /// This is important because we want to prevent a crash as UI can be enumerating over the worker states while
        /// we are mutating them.
        /// </summary>
        private readonly object _statesLock;

        /// <summary>
        /// Backing field for GlobalState; write it through the property so change notifications are
        /// raised.
        /// </summary>
        private AggregatedWorkerState _globalState;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkersStateMachine"/> class.
        /// Upon creation we need to ensure all Workers are in Start State for a periodic worker type
        /// as well as for NetworkPaused State if Network is Unavailable.
        /// </summary>
        /// <param name="remoteExperiment"> service for weblab experiment handling </param>
        /// <param name="clock"> time source </param>
        /// <param name="appRestart">The app restart.</param>
        /// <param name="networkDetector"> network detector </param>
        /// <param name="serviceDetector"> service detector </param>
        /// <param name="cloudDriveEvents"> cloud drive events </param>
        /// <param name="schedulers"> schedulers </param>
        /// <param name="customerSettings"> customer settings </param>
        /// <param name="timer"> timer </param>
        /// <param name="eventService"> cross app event service </param>
        /// <param name="logger"> logs </param>
        public WorkersStateMachine(
            Amazon.CloudDrive.Services.IHealthMetricService healthMetricService,
            IAppSettings appSettings,
            IRemoteExperimentHelper remoteExperiment,
            IClock clock,
            LateBound<IAppRestart> appRestart,
            INetworkDetector networkDetector,
            IServiceDetector serviceDetector,
            IObservable<ICloudDriveEvent> cloudDriveEvents,
            ISchedulers schedulers,
            Mutable<ICustomerSettings> customerSettings,
            TickTockTimer timer,
            IEventService eventService,
            ILogger logger)
        {
            // Five of the dependencies fail fast with ArgumentNullException here; the remaining
            // ones are stored as given.
            _healthMetricsService = healthMetricService ?? throw new ArgumentNullException(nameof(healthMetricService));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
            _appRestart = appRestart ?? throw new ArgumentNullException(nameof(appRestart));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // The aggregate starts as Running even though no worker is tracked yet; the health
            // check later recomputes it from the real worker states.
            GlobalState = AggregatedWorkerState.Running;
            _statesLock = new object();
            _opsLock = new SemaphoreSlim(1);
            // The collection must exist before WireEvents runs, because the event handlers and
            // health checks read it.
            WorkerStates = new ObservableCollectionExtended<IWorkerState>();
            _eventService = eventService;
            _remoteExperiment = remoteExperiment;
            // Wired last so every field and lock the handlers use is already assigned when the
            // first detector or event values arrive.
            _eventsSubscription = WireEvents(networkDetector, serviceDetector, cloudDriveEvents, customerSettings, timer, schedulers);
        }

        /// <inheritdoc />
        public IObservableCollection<IWorkerState> WorkerStates { get; }

        /// <inheritdoc />
        public async Task<bool> AddAndStart<TWorker>() where TWorker : class, IWorker
        {
            // GetWorker sits outside the try, so an unresolvable worker type throws
            // NotImplementedException straight to the caller instead of being reported through
            // UnhandledException.
            var worker = GetWorker<TWorker>();
            var opSuccess = false;
            IWorkerState workerState = null;
            try
            {
                lock (_statesLock)
                {
                    // Reuses the tracked state when the worker is already present, so a second
                    // AddAndStart refreshes it instead of adding a duplicate.
                    // A pausable worker gets the pausable state, which PauseAll and ResumeAll act on.
                    workerState = WorkerStates.SingleOrDefault(x => x.Worker == worker)
                        ?? (worker is IPausableWorker pausable ? new PausableWorkerState(pausable) : new WorkerState(worker));
                }

                // The state object is refreshed even when it is a fresh one not yet in
                // WorkerStates; it is added only after a successful start, so a failed start of a
                // new worker leaves nothing tracked.
                workerState.Refresh(newState: AggregatedWorkerState.Transitioning);
                // Start runs without taking _opsLock, so it can overlap with a bulk operation that
                // is already running.
                opSuccess = await worker.Start().ConfigureAwait(false);
                // A tracked worker whose start returned false stays in WorkerStates as
                // ForceStopped, which the periodic health check later tries to start again.
                workerState.Refresh(opSuccess ? AggregatedWorkerState.Running : AggregatedWorkerState.ForceStopped);
            }
            catch (Exception e)
            {
                // The exception goes to the worker's own UnhandledException delegate; for a worker
                // tracked earlier this includes the crash handler attached below, so a throwing
                // start can lead into OnWorkerCrashed.
                worker.UnhandledException(e);
                opSuccess = false;
            }

            // From here on the worker is known to be running; what remains is to record it and,
            // for the uploader, apply the rule below.
            if (opSuccess)
            {
                lock (_statesLock)
                {
                    // Contains is true only when the state object was reused from WorkerStates
                    // above; in that case no second crash handler is attached.
                    if (WorkerStates.Contains(workerState))
                    {
                        workerState.Refresh(AggregatedWorkerState.Running);
                    }
                    else
                    {
                        // Adding and hooking happen under the same lock, so a reader of
                        // WorkerStates never sees a tracked worker without its crash handler.
                        WorkerStates.Add(workerState);
                        // Captures this particular state object, so crash counting in
                        // OnWorkerCrashed accumulates on the state that was added here.
                        worker.UnhandledException += async e =>
                        {
                            await OnWorkerCrashed<TWorker>(e, workerState).ConfigureAwait(false);
                        };
                    }
                }

                // A BackupUploaderWorker started while one of the three sync workers is tracked
                // is stopped again at once (the sync workers upload then), and AddAndStart still
                // returns true.
                if (typeof(TWorker) == typeof(BackupUploaderWorker))
                {
                    lock (_statesLock)
                    {
                        if (!WorkerStates.Any(x => x.Worker.GetType() == typeof(SyncWorker) ||
                                                  x.Worker.GetType() == typeof(SyncWatcherWorker) ||
                                                  x.Worker.GetType() == typeof(SyncReconciliationWorker))) return true;
                    }

                    // Stop removes the uploader's state from WorkerStates again; its result is
                    // discarded and the method still reports the successful start.
                    _ = await this.Stop<BackupUploaderWorker>().ConfigureAwait(false);
                }
            }

            return opSuccess;
        }

        /// <inheritdoc />
        public async Task<bool> Stop<TWorker>() where TWorker : class, IWorker
        {
            // As in AddAndStart, a type that cannot be resolved throws here rather than returning
            // false.
            var worker = GetWorker<TWorker>();
            var opSuccess = false;
            try
            {
                // SafeRun holds _opsLock for the whole worker call, so this stop waits for any
                // bulk operation or health check in progress and blocks them while it runs.
                opSuccess = await SafeRun(worker.Stop, worker.GetType().Name, "Stop").ConfigureAwait(false);
                if (opSuccess)
                {
                    lock (_statesLock)
                    {
                        // A successful Stop removes the state entirely (StopAll instead keeps it
                        // and marks it Stopped); a failed Stop leaves the state as it was.
                        WorkerStates.RemoveMany(WorkerStates.Where(x => x.Worker == worker).ToList());
                    }
                }
            }
            catch (Exception e)
            {
                // SafeRun logs and rethrows, so exceptions from the worker's Stop arrive here and
                // are forwarded to the worker's UnhandledException delegate.
                worker.UnhandledException(e);
            }

            return opSuccess;
        }

        /// <inheritdoc />
        public async Task<bool> Restart<TWorker>(Action intermediateAction = null) where TWorker : class, IWorker
        {
            // Only used for the final log line.
            var componentName = typeof(TWorker).Name;
            // Stop removes the worker's state, so the following AddAndStart builds a new state
            // object rather than reusing the old one.
            var success = await Stop<TWorker>().ConfigureAwait(false);
            if (success)
            {
                // The intermediate action runs only in the gap between a successful stop and the
                // new start; OnWorkerCrashed uses it to mark the old state ForceStopped.
                intermediateAction?.Invoke();
            }

            // Short-circuits: when Stop failed, no start is attempted and the result is false.
            success = success && await AddAndStart<TWorker>().ConfigureAwait(false);
            _logger.Information($"Completed {nameof(Restart)} on {componentName} | Result = {success}");
            return success;
        }

        /// <inheritdoc />
        public async Task<bool> Pause<TWorker>(PauseSource pauseSource)
            where TWorker : class, IPausableWorker
        {
            // The type constraint already requires IPausableWorker, so the pattern match below
            // fails only if GetWorker returned something else.
            var worker = GetWorker<TWorker>();
            if (!(worker is IPausableWorker pausableWorker))
            {
                Assume.ShouldNotHappen("This cannot be invoked by a worker that is not typeof(IPausableWorker)");
                return false;
            }

            IPausableWorkerState workerState;
            lock (_statesLock)
            {
                workerState = WorkerStates
                    .OfType<IPausableWorkerState>()
                    .SingleOrDefault(x => x.Worker == pausableWorker);
                // An untracked worker counts as nothing to pause and reports success without
                // calling the worker.
                if (workerState == null)
                {
                    return true;
                }
            }

            // Saved before the Transitioning refresh so a failed pause can put the UI back to what
            // it showed before.
            var fallbackStateOnFailure = workerState.State;
            workerState.Refresh(state: AggregatedWorkerState.Transitioning, pauseSource: workerState.PauseSource);
            var opSuccess = false;
            try
            {
                // An already paused worker is not called again; for example a worker Paused with
                // NetworkPaused that gets Pause(ServicePaused) keeps running no code and ends with
                // NetworkPaused and ServicePaused both set.
                opSuccess = fallbackStateOnFailure.HasFlag(AggregatedWorkerState.Paused) ||
                            await SafeRun(pausableWorker.Pause, typeof(TWorker).Name, "Pause").ConfigureAwait(false);
            }
            catch (Exception e)
            {
                worker.UnhandledException(e);
            }
            finally
            {
                if (opSuccess)
                {
                    // Pause sources accumulate with a bitwise OR, so each source that asked for
                    // the pause is remembered and Resume can clear them one by one.
                    workerState.Refresh(state: AggregatedWorkerState.Paused, pauseSource: workerState.PauseSource | pauseSource);
                }
                else
                {
                    // On failure the previous state is restored and every pause source is cleared,
                    // including ones recorded earlier.
                    workerState.Refresh(state: fallbackStateOnFailure, pauseSource: PauseSource.None);
                }
            }

            return opSuccess;
        }

        /// <inheritdoc />
        public async Task<bool> Resume<TWorker>(PauseSource? pauseSourceFilter = null)
            where TWorker : class, IPausableWorker
        {
            var worker = GetWorker<TWorker>();
            if (!(worker is IPausableWorker pausableWorker))
            {
                Assume.ShouldNotHappen("This cannot be invoked by a worker that is not typeof(IPausableWorker)");
                return false;
            }

            IPausableWorkerState workerState;
            lock (_statesLock)
            {
                workerState = WorkerStates
                    .OfType<IPausableWorkerState>()
                    .SingleOrDefault(x => x.Worker == pausableWorker);
                // Untracked workers and workers whose state is exactly Running report success
                // without a call to the worker.
                if (workerState == null || workerState.State == AggregatedWorkerState.Running)
                {
                    return true;
                }
            }

            // Captured before the Transitioning refresh; RunResume writes it back whenever the
            // worker is not actually resumed or the resume fails.
            var fallbackState = workerState.State;
            workerState.Refresh(state: AggregatedWorkerState.Transitioning, pauseSource: workerState.PauseSource);
            var opSuccess = false;
            try
            {
                // RunResume decides from pauseSourceFilter whether the worker really resumes or
                // only has one pause source removed; SafeRun supplies the _opsLock around the
                // worker call.
                opSuccess = await RunResume(() =>
                    SafeRun(pausableWorker.Resume, typeof(TWorker).Name, "Resume"), workerState, fallbackState, pauseSourceFilter).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                worker.UnhandledException(e);
            }

            return opSuccess;
        }

        /// <inheritdoc />
        public async Task<bool> Interrupt<TWorker>(PauseSource pauseSource, Action intermediateAction = null, Action<TWorker> preAction = null) where TWorker : class, IPausableWorker
        {
            // The whole interrupt runs on a thread-pool task, and unlike the other single-worker
            // operations it does not take _opsLock.
            var result = await Task.Run(async () =>
            {
                const string operationName = nameof(Interrupt);
                var componentName = typeof(TWorker).Name;
                var worker = GetWorker<TWorker>();
                IPausableWorkerState workerState = null;
                try
                {
                    if (!(worker is IPausableWorker pausableWorker))
                    {
                        Assume.ShouldNotHappen("This cannot be invoked by a worker that is not typeof(IPausableWorker)");
                        return false;
                    }
                    lock (_statesLock)
                    {
                        workerState = WorkerStates.OfType<IPausableWorkerState>().SingleOrDefault(x => x.Worker == pausableWorker);
                    }
                    // An untracked worker still gets interrupted; only the state updates are
                    // skipped because workerState stays null.
                    workerState?.Refresh(AggregatedWorkerState.Transitioning, pauseSource: workerState.PauseSource);

                    // The pre-action receives the typed worker and runs after the state shows
                    // Transitioning but before the interrupt itself.
                    preAction?.Invoke(worker);

                    var result = await pausableWorker.Interrupt(intermediateAction).ConfigureAwait(false);
                    // The state returns to whatever PreviousState the state object holds, with its
                    // pause sources unchanged, regardless of the interrupt's result.
                    workerState?.Refresh(workerState.PreviousState, pauseSource: workerState.PauseSource);
                    _logger.Information($"Completed {operationName} on {componentName} | Result = {result}");
                    return result;
                }
                catch (Exception e)
                {
                    worker.UnhandledException(e);
                    _logger.Error(e, $"Failed to run {operationName} on {componentName}");
                    return false;
                }
            });
            return result;
        }

        /// <inheritdoc />
        public async Task<bool> Refresh<TWorker>() where TWorker : class, IRefreshableWorker
        {
            // The worker need not be tracked; GetWorker can resolve it from the service locator,
            // and no state object is touched either way.
            var worker = GetWorker<TWorker>();
            if (!(worker is IRefreshableWorker newWorker))
            {
                Assume.ShouldNotHappen("This cannot be invoked by a worker that is not typeof(IRefreshableWorker)");
                return false;
            }

            var opSuccess = false;
            try
            {
                // Runs under _opsLock through SafeRun, so a single refresh is serialized with
                // every other worker operation.
                opSuccess = await SafeRun(newWorker.RefreshCustomerSettings, typeof(TWorker).Name, "Refresh").ConfigureAwait(false);
            }
            catch (Exception e)
            {
                worker.UnhandledException(e);
            }

            return opSuccess;
        }

        /// <inheritdoc />
        public async Task<bool> PauseAll(PauseSource pauseSource)
        {
            // Start of the timing published as the PauseAll metric at the end.
            var startTime = _clock.Now;
            var opSuccess = true;
            // Saved before the Transitioning value so GlobalState can be restored if any pause
            // fails.
            var fallbackState = GlobalState;
            // Set before waiting for _opsLock so the UI shows the change immediately, even while
            // another operation still holds the semaphore.
            GlobalState = AggregatedWorkerState.Transitioning;
            try
            {
                // The workers below are called directly rather than through SafeRun, because
                // SafeRun waits on this same single-slot semaphore and would never get it while
                // this method holds it.
                await _opsLock.WaitAsync().ConfigureAwait(false);
                IEnumerable<IPausableWorkerState> workers;
                lock (_statesLock)
                {
                    // Copied into a list under _statesLock so the slow worker calls run outside
                    // that lock and UI enumeration of WorkerStates is not blocked meanwhile.
                    workers = WorkerStates.OfType<PausableWorkerState>().ToList();
                }

                foreach (var pausableWorkerState in workers)
                {
                    if (!(pausableWorkerState.Worker is IPausableWorker pausableWorker))
                    {
                        continue;
                    }

                    var componentName = pausableWorker.GetType().Name;
                    _logger.Information($"Running Pause on {componentName} | Pause Source: {pauseSource.ToString()}");
                    var fallBackState = pausableWorkerState.State;

                    // refresh the state to transitioning for UI to depict updates appropriately.
                    pausableWorkerState.Refresh(state: AggregatedWorkerState.Transitioning, pauseSource: pausableWorkerState.PauseSource);
                    // Already paused workers are not called again but still get the new pause
                    // source added below.
                    var result = fallBackState.HasFlag(AggregatedWorkerState.Paused) || await pausableWorker.Pause().ConfigureAwait(false);
                    if (result)
                    {
                        // Pause sources combine with OR; a worker paused first for NetworkPaused
                        // and then here for ServicePaused carries both.
                        pausableWorkerState.Refresh(AggregatedWorkerState.Paused, pausableWorkerState.PauseSource | pauseSource);
                        _logger.Information($"Completed Pause on {componentName}");
                    }
                    else
                    {
                        // Unlike Pause, a failed pause here keeps the worker's existing pause
                        // sources instead of clearing them.
                        pausableWorkerState.Refresh(fallBackState, pausableWorkerState.PauseSource);
                        _logger.Information($"Failed to run Pause on {componentName}");
                    }

                    // One failure makes the overall result false, but the loop still tries every
                    // remaining worker; only an exception stops it early.
                    opSuccess &= result;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Failed to run {nameof(PauseAll)} operation on all {nameof(IPausableWorker)}");
                opSuccess = false;
            }
            finally
            {
                _opsLock.Release();
                // GlobalState becomes Paused only when every pausable worker paused; with no
                // pausable workers tracked the loop is empty, the result is true and GlobalState
                // still becomes Paused.
                GlobalState = opSuccess ? AggregatedWorkerState.Paused : fallbackState;
            }

            // The pivot splits the published duration into success and failure series.
            var pivot = opSuccess ? Pivots.Reliability.Success : Pivots.Reliability.Failure;
            PublishTimerMetricWithPivot(HealthMetrics.WorkersStateMachine.PauseAllInMilliseconds, pivot,
                (int)(_clock.Now - startTime).TotalMilliseconds);
            return opSuccess;
        }

        /// <inheritdoc />
        public async Task<bool> ResumeAll(PauseSource? pauseSourceFilter = null)
        {
            var startTime = _clock.Now;
            var opSuccess = true;
            // Saved so GlobalState can fall back when no worker ends up Running.
            var fallbackState = GlobalState;
            GlobalState = AggregatedWorkerState.Transitioning;
            try
            {
                await _opsLock.WaitAsync().ConfigureAwait(false);
                IEnumerable<IPausableWorkerState> workers;
                lock (_statesLock)
                {
                    // Only states carrying the Paused flag are candidates; states that are Running
                    // or Stopped are never touched by ResumeAll.
                    workers = WorkerStates.OfType<PausableWorkerState>().Where(x => x.State.HasFlag(AggregatedWorkerState.Paused));
                }

                foreach (var worker in workers)
                {
                    if (!(worker.Worker is IPausableWorker pausableWorker))
                    {
                        continue;
                    }

                    var componentName = pausableWorker.GetType().Name;
                    _logger.Information($"Running Resume on {componentName}");
                    var fallBackState = worker.State;

                    // refresh the state to transitioning for UI to depict updates appropriately.
                    worker.Refresh(state: AggregatedWorkerState.Transitioning, pauseSource: worker.PauseSource);
                    // Called without SafeRun because _opsLock is already held; with a filter, a
                    // worker paused by several sources only loses that one source and stays
                    // paused, while RunResume still returns true for it.
                    var result = await RunResume(pausableWorker.Resume, worker, fallBackState, pauseSourceFilter).ConfigureAwait(false);
                    opSuccess &= result;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Failed to run {nameof(PauseAll)} operation on all {nameof(IPausableWorker)}");
                opSuccess = false;
            }
            finally
            {
                _opsLock.Release();
                // Evaluated over all tracked states, including non-pausable ones, so a running
                // non-pausable worker alone is enough to make GlobalState Running.
                lock (_statesLock)
                {
                    // Ensure at the end of this operation, if there is at least one worker running,
                    // Global state should be always Running
                    GlobalState = WorkerStates.Any(x => x.State == AggregatedWorkerState.Running)
                        ? AggregatedWorkerState.Running
                        : fallbackState;
                }
            }

            var pivot = opSuccess ? Pivots.Reliability.Success : Pivots.Reliability.Failure;
            PublishTimerMetricWithPivot(HealthMetrics.WorkersStateMachine.ResumeAllInMilliseconds, pivot,
                (int)(_clock.Now - startTime).TotalMilliseconds);
            return opSuccess;
        }

        /// <inheritdoc />
        public async Task<bool> StopAll(Func<IWorker, bool> workersToStopPredicate = null)
        {
            var startTime = _clock.Now;
            var opSuccess = true;
            var fallbackState = GlobalState;
            GlobalState = AggregatedWorkerState.Transitioning;
            try
            {
                // Worker Stop calls below go straight to the worker because this method already
                // holds the single-slot semaphore that SafeRun would wait on.
                await _opsLock.WaitAsync().ConfigureAwait(false);
                IDictionary<IWorker, IWorkerState> workersDictionary;
                lock (_statesLock)
                {
                    // A null predicate selects every tracked worker, pausable or not; the
                    // dictionary is keyed by worker instance, so two states for one instance would
                    // make ToDictionary throw and end in the catch below.
                    workersDictionary = workersToStopPredicate == null
                        ? WorkerStates.ToDictionary(w => w.Worker, w => w)
                        : WorkerStates.Where(w => workersToStopPredicate.Invoke(w.Worker)).ToDictionary(w => w.Worker, w => w);
                }

                // Iteration happens outside _statesLock over the copied dictionary, so the slow
                // Stop calls do not block readers of WorkerStates.
                foreach (var (iWorker, workerState) in workersDictionary)
                {
                    var componentName = iWorker.GetType().Name;
                    _logger.Information($"Running Stop on {componentName}");
                    var fallBackState = workerState.State;

                    // refresh the state to transitioning for UI to depict updates appropriately.
                    workerState.Refresh(newState: AggregatedWorkerState.Transitioning);
                    // Unlike Stop, a successful stop here keeps the state in WorkerStates and only
                    // marks it Stopped.
                    var result = await iWorker.Stop().ConfigureAwait(false);
                    if (result)
                    {
                        workerState.Refresh(AggregatedWorkerState.Stopped);
                        _logger.Information($"Completed Stop on {componentName}");
                    }
                    else
                    {
                        workerState.Refresh(fallBackState);
                        _logger.Information($"Failed to run Stop on {componentName}");
                    }

                    opSuccess &= result;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Failed to run {nameof(StopAll)} operation on all {nameof(IWorker)}");
                opSuccess = false;
            }
            finally
            {
                _opsLock.Release();
                lock (_statesLock)
                {
                    // Checked against all tracked states, not just the selected ones: stopping a
                    // subset that leaves any worker without the Stopped flag restores the previous
                    // GlobalState even when every selected stop succeeded.
                    GlobalState = !opSuccess || !WorkerStates.All(x => x.State.HasFlag(AggregatedWorkerState.Stopped))
                        ? fallbackState
                        : AggregatedWorkerState.Stopped;
                }
            }

            var pivot = opSuccess ? Pivots.Reliability.Success : Pivots.Reliability.Failure;
            PublishTimerMetricWithPivot(HealthMetrics.WorkersStateMachine.StopAllInMilliseconds, pivot,
                (int)(_clock.Now - startTime).TotalMilliseconds);
            return opSuccess;
        }

        /// <inheritdoc />
        public async Task<bool> RefreshAll()
        {
            var startTime = _clock.Now;
            var opSuccess = true;
            try
            {
                // RefreshAll changes no worker state and leaves GlobalState alone; it only
                // serializes the settings refresh with other operations.
                await _opsLock.WaitAsync().ConfigureAwait(false);
                IEnumerable<IWorkerState> workerStates;
                lock (_statesLock)
                {
                    // Materialized with ToList under _statesLock so the refresh calls run outside
                    // it.
                    workerStates = WorkerStates.Where(x => x.Worker is IRefreshableWorker).ToList();
                }

                foreach (var workerState in workerStates)
                {
                    if (!(workerState.Worker is IRefreshableWorker refreshableWorker)) continue; // Continues are dangerous - be very careful before use
                    var componentName = refreshableWorker.GetType().Name;
                    _logger.Information($"Running Refresh on {componentName}");
                    // Called directly rather than through SafeRun, since this method already holds
                    // _opsLock and SafeRun would wait on it.
                    var result = await refreshableWorker.RefreshCustomerSettings().ConfigureAwait(false);
                    _logger.Information(result ? $"Completed Refresh on {componentName}" : $"Failed to run Refresh on {componentName}");
                    opSuccess &= result;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Failed to run {nameof(RefreshAll)} operation on all {nameof(IPausableWorker)}");
                opSuccess = false;
            }
            finally
            {
                _opsLock.Release();
            }

            var pivot = opSuccess ? Pivots.Reliability.Success : Pivots.Reliability.Failure;
            PublishTimerMetricWithPivot(HealthMetrics.WorkersStateMachine.RefreshAllInMilliseconds, pivot,
                (int)(_clock.Now - startTime).TotalMilliseconds);
            return opSuccess;
        }

        /// <inheritdoc />
        public AggregatedWorkerState GlobalState
        {
            get => _globalState;
            // RaiseAndSetIfChanged notifies observers only when the value actually differs, so
            // writing the same aggregate again raises no change.
            private set => this.RaiseAndSetIfChanged(ref _globalState, value);
        }

        private void PublishTimerMetricWithPivot(Enum counterName, Enum pivotName, int timeInMilliseconds)
        {
            // Records the duration in milliseconds under the given counter, split by the success
            // or failure pivot.
            _healthMetricsService.AddHealthMetricWithPivot(counterName, pivotName, timeInMilliseconds);
        }

        /// <summary>
        /// Shared by Resume and ResumeAll; the caller has already set the state to Transitioning
        /// and supplies the state to fall back to.
        /// </summary>
        private static async Task<bool> RunResume(Func<Task<bool>> resumeTask,
            IPausableWorkerState workerState, AggregatedWorkerState fallbackState, PauseSource? pauseSourceFilter = null)
        {
            // Without a filter, or when the worker's pause sources equal the filter exactly, the
            // worker is really resumed and on success all its pause sources are cleared.
            if (!pauseSourceFilter.HasValue || workerState.PauseSource == pauseSourceFilter.Value)
            {
                var result = await resumeTask().ConfigureAwait(false);
                if (result)
                {
                    workerState.Refresh(state: AggregatedWorkerState.Running, pauseSource: PauseSource.None);
                }
                else
                {
                    workerState.Refresh(state: fallbackState, pauseSource: workerState.PauseSource);
                }

                return result;
            }

            // Here the filter does not match exactly, so the worker stays paused: for sources
            // NetworkPaused plus ServicePaused and filter NetworkPaused, only NetworkPaused is
            // cleared, and a later resume with filter ServicePaused then matches exactly and
            // resumes it.
            if (workerState.PauseSource.HasFlag(pauseSourceFilter.Value))
            {
                // Clear the specific pauseSourceFilter flag and retain other flages
                workerState.Refresh(state: fallbackState, pauseSource: workerState.PauseSource & ~pauseSourceFilter.Value);
            }
            else
            {
                workerState.Refresh(state: fallbackState, pauseSource: workerState.PauseSource);
            }

            // Reports success even though no worker call was made, so a partial un-pause does not
            // count as a failure in ResumeAll.
            return true;
        }

        // ReSharper disable once SuggestBaseTypeForParameter
        private async Task OnWorkerCrashed<TWorker>(Exception unhandledException, IWorkerState workerState)
            where TWorker : class, IWorker
        {
            // Passes the crash time and the window start (now minus
            // WorkerMaxRestartsWindowInSeconds) to the state object, which keeps the crash times
            // that CrashReportingTimes exposes.
            workerState.ReportCrash(unhandledException, _clock.Now, _clock.Now.AddSeconds(-_appSettings.WorkerMaxRestartsWindowInSeconds));
            var noOfReportedCrashesInLastDuration = workerState.CrashReportingTimes.Count;

            // With WorkerMaxRestarts set to 3, the crash that brings the count in
            // CrashReportingTimes to 3 takes the app-restart path below instead of restarting the
            // worker.
            var maxAllowedRestarts = _appSettings.WorkerMaxRestarts;
            // Don't re-initiate Workers if they are crashing for ${maxRepeatedRestarts} times in ${maxTimeWindow}
            // Before force stopping the worker make sure there are enough crashes in $maxTimeWindow
            // There are enough crashes if $noOfReportedCrashesInLastDuration >= $maxRepeatedRestarts
            if (noOfReportedCrashesInLastDuration >= maxAllowedRestarts)
            {
                // On this path the worker itself is not restarted; the fatal log, the worker's
                // metric, the crash counter and the crash log all precede the app restart.
                _logger.Fatal($"Worker {workerState.Worker.GetType().Name}\nwas force-stopped too many times in last {_appSettings.WorkerMaxRestartsWindowInSeconds} seconds.");
                App.AddHealthMetric(workerState.Worker.WorkerRestartedTooManyTimesMetric, 1);
                CrashFrequencyHelper.Instance.IncrementCrashFrequencyCounter();
                App.WriteCrashLog(HealthMetrics.Crash.App, unhandledException);
                // If the late-bound restart service resolves to null, the conditional call skips
                // the restart and the method simply returns.
                _appRestart.Invoke()?.Restart();
                return;
            }

            // Restart stops the worker, marks the crashed state ForceStopped between the stop and
            // the new start, then starts it with a fresh state; if the stop fails nothing more
            // happens.
            await Restart<TWorker>(() => workerState.Refresh(AggregatedWorkerState.ForceStopped)).ConfigureAwait(false);
        }

        // ReSharper disable once UnusedMethodReturnValue.Local
        [return: AllowNull]
        private TWorker GetWorker<TWorker>() where TWorker : class
        {
            // Tracked workers win over the locator, so operations reach the same instance that
            // WorkerStates holds.
            TWorker worker = null;
            var workerType = typeof(TWorker);
            try
            {
                lock (_statesLock)
                {
                    // Matches the exact runtime type, so a tracked subclass is not found when
                    // asking for its base type.
                    worker = WorkerStates.FirstOrDefault(x => x.Worker.GetType() == workerType)?.Worker as TWorker;
                }
                if (worker == null)
                {
                    // Falls back to the Splat locator for workers not tracked yet, such as on the
                    // first AddAndStart.
                    worker = Locator.Current.GetService(workerType) as TWorker;
                }
            }
            catch (ComponentNotRegisteredException) // Worker may not be Registered with AutoFac
            {}

            // Both a missing registration, swallowed just above, and a null lookup end here, so
            // callers never receive a null worker.
            if (worker == null)
            {
                throw new NotImplementedException($"Failed to get {workerType}. Check if Component is registered with AutoFac");
            }
            return worker;
        }

        /// <summary>
        /// Wraps a single worker call with _opsLock, logging and rethrow; it must not be used from
        /// code that already holds _opsLock, because the single-slot semaphore is not reentrant.
        /// </summary>
        private async Task<bool> SafeRun(Func<Task<bool>> task, string componentName, string operationName)
        {
            try
            {
                // Waiting inside the try means the finally releases the semaphore on every path
                // once the call has started.
                await _opsLock.WaitAsync().ConfigureAwait(false);
                var result = await task().ConfigureAwait(false);
                if (result)
                {
                    _logger.Information($"Completed {operationName} on {componentName}");
                }
                else
                {
                    _logger.Error($"Failed to run {operationName} on {componentName}");
                }

                return result;
            }
            catch (Exception e)
            {
                // SafeRun is invoked by many methods
                // Consuming the exception here will make the methods believe SafeRun
                // has executed successfully
                // For better error handling all exceptions are thrown here and
                // treating is done over there.
                _logger.Error(e, $"Failed to run {operationName} on {componentName}");
                // The exception is logged here and then handled by the calling operation, which
                // forwards it to the worker's UnhandledException delegate.
                throw;
            }
            finally
            {
                _opsLock.Release();
            }
        }

        /// <summary>
        /// Subscriptions are disposed before the states are cleared, so no event handler starts new
        /// work on the collection being emptied.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases every subscription collected in the WireEvents scope, including the
                // settings subscriptions added later on each CustomerSettingsAvailableEvent.
                _eventsSubscription?.Dispose();
                WorkerStates?.Clear();
                _opsLock?.Release();
                _opsLock?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Connects every trigger that drives the workers to the operations above and returns one
        /// scope disposing the subscriptions.
        /// </summary>
        private IDisposable WireEvents(
            INetworkDetector networkDetector,
            IServiceDetector serviceDetector,
            IObservable<ICloudDriveEvent> cloudDriveEvents,
            Mutable<ICustomerSettings> customerSettings,
            TickTockTimer timer,
            ISchedulers schedulers)
        {
            // Collects the subscriptions so Dispose can end them together.
            var scope = new CompositeDisposable();

            // Runs HealthCheck on a thread-pool task at the interval read from
            // WorkerManagerCleanupTimeInSeconds.
            timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.WorkerManagerCleanupTimeInSeconds),
                _ => Task.Run(() => HealthCheck(networkDetector, serviceDetector).ObserveFaults()));
            // Hourly and as the remote settings change, once the event handlers run (the intent's
            // handler migrates; the machine is built before sign-in and the remote settings), the
            // treatment is read again: only T1 gets the migration intent.
            bool HandlersRun() => AnyState(ws => ws.Worker is EventHandlerWorker && ws.State.HasFlag(AggregatedWorkerState.Running));
            timer.TickWhen((tick, lastRan) => tick > lastRan + TimeSpan.FromHours(1) && HandlersRun(),
                _ => Task.Run(() => ForceDisableSyncTask().ObserveFaults()));
            // A settings change also re-reads the treatment, but only once an event handler worker
            // is running.
            _appSettings.Changed
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Where(_ => HandlersRun())
                .Subscribe(_ => ForceDisableSyncTask().ObserveFaults())
                .WithScope(scope);
            // DistinctUntilChanged passes only real availability changes, plus the first value, so
            // the initial reading also triggers a pause or resume with NetworkPaused.
            networkDetector
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Select(e => e.IsAvailable)
                .DistinctUntilChanged()
                .Subscribe(OnNetworkStateChanged)
                .WithScope(scope);
            // Same pattern as the network detector, but the pause source used is ServicePaused.
            serviceDetector
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Select(e => e.IsAvailable)
                .DistinctUntilChanged()
                .Subscribe(OnServiceStateChanged)
                .WithScope(scope);
            // Each CustomerSettingsAvailableEvent adds another settings subscription to the scope,
            // each of which runs RefreshAll whenever the customer settings change.
            cloudDriveEvents
                .OfType<CustomerSettingsAvailableEvent>()
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(_ => scope.Add(SubscribeToCustomerSettings(schedulers, customerSettings)))
                .WithScope(scope);
            // After a file cold boot, any of the three sync workers not yet tracked is started in
            // turn; a BackupUploaderWorker that is already tracked is not stopped by this handler.
            cloudDriveEvents
                .OfType<FileColdBootCompletedEvent>()
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(async _ =>
                {
                    // Each flag ends true when that worker type is already tracked, and only the
                    // types whose flag stays false are started.
                    var shouldStartSyncWorker = false;
                    var shouldStartSyncWatcher = false;
                    var shouldStartSyncReconciliation = false;
                    lock (_statesLock)
                    {
                        foreach (var x in this.WorkerStates)
                        {
                            if (x.Worker.GetType() == typeof(SyncWorker))
                            {
                                shouldStartSyncWorker = true;
                            }
                            else if (x.Worker.GetType() == typeof(SyncWatcherWorker))
                            {
                                shouldStartSyncWatcher = true;
                            }
                            else if (x.Worker.GetType() == typeof(SyncReconciliationWorker))
                            {
                                shouldStartSyncReconciliation = true;
                            }
                        }
                    }

                    // Started one after another, so a slow start delays the next sync worker.
                    if (!shouldStartSyncWorker)
                    {
                        await this.AddAndStart<SyncWorker>().ConfigureAwait(false);
                    }

                    if (!shouldStartSyncWatcher)
                    {
                        await this.AddAndStart<SyncWatcherWorker>().ConfigureAwait(false);
                    }

                    if (!shouldStartSyncReconciliation)
                    {
                        await this.AddAndStart<SyncReconciliationWorker>().ConfigureAwait(false);
                    }
                })
                .WithScope(scope);

            cloudDriveEvents
                .OfType<Services.CloudDrive.Workers.CloudDriveGetChangesStartCompletedEvent>()
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(async _ =>
                {
                    // True when the uploader is already tracked. Otherwise AddAndStart runs, and
                    // it keeps the uploader only if no sync worker is tracked.
                    var shouldStartBackupUploaderWorker = false;
                    lock (_statesLock)
                    {
                        shouldStartBackupUploaderWorker = this.WorkerStates.Any(x => x.Worker.GetType() == typeof(BackupUploaderWorker));
                    }

                    if (!shouldStartBackupUploaderWorker)
                    {
                        await this.AddAndStart<BackupUploaderWorker>().ConfigureAwait(false);
                    }
                })
                .WithScope(scope);

            return scope;
        }

        /// <summary>
        /// Publishes the migration intent only when the treatment string equals T1; any other
        /// treatment makes the call a no-op.
        /// </summary>
        private async Task ForceDisableSyncTask()
        {
            if (_remoteExperiment.GetTreatment(_appSettings.EnableForceSyncToBackupMigration) != "T1")
            {
                return;
            }

            _eventService.Publish(new ForceSyncToBackupMigrationIntent());
        }

        /// <summary>
        /// Repairs worker states that no longer match reality; order matters: first resume workers
        /// paused for a cause that has cleared, then restart force-stopped ones, then re-pause for
        /// causes still present, then recompute GlobalState.
        /// </summary>
        private async Task HealthCheck(INetworkDetector networkDetector, IServiceDetector serviceDetector)
        {
            _logger.Debug($"[Workers][Health-Check] Started");
            var sw = System.Diagnostics.Stopwatch.StartNew();
            // A worker paused for both NetworkPaused and ServicePaused is resumed here when the
            // network is up, even if the service is down; the service block further on then pauses
            // it again with ServicePaused alone.
            if (networkDetector.IsAvailable)
            {
                await HealthCheckSystemPausedWorkers(PauseSource.NetworkPaused).ConfigureAwait(false);
            }

            if (serviceDetector.IsAvailable)
            {
                await HealthCheckSystemPausedWorkers(PauseSource.ServicePaused).ConfigureAwait(false);
            }

            // Healthcheck for Force Stopped
            await HealthCheckForceStoppedWorkers().ConfigureAwait(false);

            // Checked after the resume pass, so workers resumed above are paused again if the
            // network dropped during the check.
            if (!networkDetector.IsAvailable)
            {
                // If even a single worker doesn't have NetworkPaused Flags Set, pause all workers due to Network
                if (AnyState(ws => ws is IPausableWorkerState pausableWorkerState
                                   && (pausableWorkerState.State != AggregatedWorkerState.Paused
                                       || !pausableWorkerState.PauseSource.HasFlag(PauseSource.NetworkPaused))))
                {
                    // PauseAll leaves already paused workers uncalled and only adds the
                    // NetworkPaused source to them.
                    var result = await PauseAll(PauseSource.NetworkPaused).ConfigureAwait(false);
                    if (result)
                    {
                        _logger.Information($"[Workers][HealthCheck] Fixed Workers that were not NetworkPaused");
                    }
                }
            }

            if (!serviceDetector.IsAvailable)
            {
                // If even a single worker doesn't have ServicePaused Flags Set, pause all workers due to Service
                if (AnyState(ws => ws is IPausableWorkerState pausableWorkerState
                                   && (pausableWorkerState.State != AggregatedWorkerState.Paused
                                       || !pausableWorkerState.PauseSource.HasFlag(PauseSource.ServicePaused))))
                {
                    var result = await PauseAll(PauseSource.ServicePaused).ConfigureAwait(false);
                    if (result)
                    {
                        _logger.Information($"[Workers][HealthCheck] Fixed Workers that were not ServicePaused");
                    }
                }
            }

            // Runs last so the aggregate reflects the outcome of all the repairs above.
            HealthCheckGlobalState();
            _logger.Debug($"[Health-Check] finished | Time Taken: {sw.ElapsedMilliseconds} milliseconds");
        }

        /// <summary>
        /// Recomputes GlobalState from the tracked states in a fixed priority: all pausable workers
        /// Paused, then any worker Running, then all workers Stopped; if none applies GlobalState
        /// is left as it is.
        /// </summary>
        private void HealthCheckGlobalState()
        {
            // Non-pausable states are ignored here; the result is true only when at least one
            // pausable state exists and every pausable state is exactly Paused.
            static bool AllWorkersPaused(IEnumerable<IWorkerState> states)
            {
                // Starting at false keeps a collection with no pausable states from counting as
                // all paused.
                var result = false;
                foreach (var state in states)
                {
                    if (state is IPausableWorkerState pausableWorkerState)
                    {
                        if (pausableWorkerState.State != AggregatedWorkerState.Paused)
                        {
                            return false;
                        }

                        result = true;
                    }
                }

                return result;
            }

            lock (_statesLock)
            {
                var allWorkerStates = WorkerStates;

                // With an empty WorkerStates the first two checks fail and the All check below
                // succeeds, so GlobalState becomes Stopped.
                if(AllWorkersPaused(allWorkerStates)) {
                    GlobalState = AggregatedWorkerState.Paused;
                    return;
                }

                // Exact comparison, so a state that combines Running with other flags does not
                // count here.
                if (allWorkerStates.Any(ws => ws.State == AggregatedWorkerState.Running))
                {
                    GlobalState = AggregatedWorkerState.Running;
                    return;
                }

                if (allWorkerStates.All(ws => ws.State.HasFlag(AggregatedWorkerState.Stopped)))
                {
                    GlobalState = AggregatedWorkerState.Stopped;
                    return;
                }
            }
        }

        /// <summary>
        /// Resumes workers still Paused with the given source even though that source has cleared;
        /// a worker resumed here loses all its pause sources, not just this one.
        /// </summary>
        private async Task HealthCheckSystemPausedWorkers(PauseSource badPauseSource)
        {
            IEnumerable<IPausableWorkerState> badPausableWorkerStates;
            lock (_statesLock)
            {
                // Copied with ToList under _statesLock so the resume calls below run outside it.
                badPausableWorkerStates = WorkerStates.OfType<PausableWorkerState>()
                .Where(pws => pws.State == AggregatedWorkerState.Paused && pws.PauseSource.HasFlag(badPauseSource)).ToList();
            }

            try
            {
                // Held for the whole pass, so worker Resume is called directly rather than through
                // SafeRun, which would wait on this same semaphore.
                await _opsLock.WaitAsync().ConfigureAwait(false);
                var countBadSystemPauseWorkers = 0;
                foreach (var badPausableWorkerState in badPausableWorkerStates)
                {
                    // The snapshot holds concrete PausableWorkerState objects, whose workers are
                    // pausable, so this skip does not normally fire.
                    if (!(badPausableWorkerState.Worker is IPausableWorker pausableWorker)) continue; // Continues are dangerous - be very careful before use
                    var fallbackState = badPausableWorkerState.State;
                    badPausableWorkerState.Refresh(AggregatedWorkerState.Transitioning, badPausableWorkerState.PauseSource);
                    // Any exception from a worker ends the whole pass in the empty catch below,
                    // without logging and without touching the remaining workers.
                    var resumeResult = await pausableWorker.Resume().ConfigureAwait(false);
                    if (resumeResult)
                    {
                        // A successful resume clears every pause source, matching what RunResume
                        // does for an exact filter match.
                        badPausableWorkerState.Refresh(AggregatedWorkerState.Running, PauseSource.None);
                        countBadSystemPauseWorkers++;
                    }
                    else
                    {
                        badPausableWorkerState.Refresh(fallbackState, badPausableWorkerState.PauseSource);
                    }
                }

                if (countBadSystemPauseWorkers > 0)
                {
                    _logger.Information($"[Workers][HealthCheck] Fixed {countBadSystemPauseWorkers} Workers wrongly in {badPauseSource.ToString()} State");
                }
            }
            catch (Exception) {}
            finally
            {
                _opsLock.Release();
            }
        }

        /// <summary>
        /// Tries to start again every worker left ForceStopped, such as one whose start failed in
        /// AddAndStart; states marked Stopped are not touched.
        /// </summary>
        private async Task HealthCheckForceStoppedWorkers()
        {
            IEnumerable<IWorkerState> badStoppedWorkerStates;
            lock (_statesLock)
            {
                badStoppedWorkerStates = WorkerStates.Where(x =>
                    x.State == AggregatedWorkerState.ForceStopped);
            }

            try
            {
                // As in the other health check, _opsLock is held for the whole pass, so Start is
                // called on the worker directly.
                await _opsLock.WaitAsync().ConfigureAwait(false);
                var countForceStoppedWorker = 0;
                foreach (var badWorkerState in badStoppedWorkerStates)
                {
                    var fallbackState = badWorkerState.State;
                    badWorkerState.Refresh(AggregatedWorkerState.Transitioning);
                    // Starts the worker directly, without AddAndStart, so no new crash handler is
                    // attached and the BackupUploaderWorker rule is not applied.
                    var startResult = await badWorkerState.Worker.Start().ConfigureAwait(false);
                    if (startResult)
                    {
                        badWorkerState.Refresh(AggregatedWorkerState.Running);
                        countForceStoppedWorker++;
                    }
                    else
                    {
                        badWorkerState.Refresh(fallbackState);
                    }
                }

                if (countForceStoppedWorker > 0)
                {
                    _logger.Information($"[Workers][HealthCheck] Fixed {countForceStoppedWorker} Workers wrongly in ForceStopped State");
                }
            }
            catch (Exception) { }
            finally
            {
                _opsLock.Release();
            }
        }

        /// <summary>
        /// Runs for each distinct availability value from the network detector and maps it to
        /// ResumeAll or PauseAll with the NetworkPaused source.
        /// </summary>
        private async void OnNetworkStateChanged(bool isAvailable)
        {
            // Taken before the Transitioning value is written, so a failed operation restores what
            // was shown before.
            var fallbackState = GlobalState;
            GlobalState = AggregatedWorkerState.Transitioning;
            // With isAvailable true and ResumeAll returning false, the right side is still
            // evaluated but !isAvailable is false, so PauseAll is never called and the result is
            // false.
            var opSuccess = isAvailable && await ResumeAll(PauseSource.NetworkPaused).ConfigureAwait(false)
                            || (!isAvailable && await PauseAll(PauseSource.NetworkPaused).ConfigureAwait(false));

            // Written after ResumeAll or PauseAll return, so it replaces what their finally blocks
            // put into GlobalState: success always yields Running when available and Paused when
            // not.
            GlobalState = opSuccess
                ? (isAvailable ? AggregatedWorkerState.Running : AggregatedWorkerState.Paused)
                : fallbackState;
        }

        /// <summary>
        /// Service counterpart of OnNetworkStateChanged; it does not show Transitioning first and
        /// derives the final value from the worker states instead of assuming it.
        /// </summary>
        private async void OnServiceStateChanged(bool isAvailable)
        {
            var fallbackState = GlobalState;

            // Same precedence as in the network handler: an available service with a failed
            // ResumeAll never falls through to PauseAll.
            var opSuccess = isAvailable && await ResumeAll(PauseSource.ServicePaused).ConfigureAwait(false)
                            || (!isAvailable && await PauseAll(PauseSource.ServicePaused).ConfigureAwait(false));
            lock (_statesLock)
            {
                // After a successful resume the aggregate is Running only if some worker is
                // exactly Running; after a successful pause it is Paused only if every tracked
                // state, including non-pausable ones, is exactly Paused; otherwise the previous
                // value stays.
                GlobalState = opSuccess
                    ? (isAvailable
                        ? (WorkerStates.Any(x => x.State == AggregatedWorkerState.Running)
                            ? AggregatedWorkerState.Running
                            : fallbackState)
                        : (WorkerStates.All(x => x.State == AggregatedWorkerState.Paused)
                            ? AggregatedWorkerState.Paused
                            : fallbackState))
                    : fallbackState;
            }
        }

        /// <summary>
        /// May return null when the customer settings cannot be obtained; otherwise every settings
        /// change schedules RefreshAll on a thread-pool task.
        /// </summary>
        [return: AllowNull]
        private IDisposable SubscribeToCustomerSettings(ISchedulers schedulers, Mutable<ICustomerSettings> customerSettings)
        {
            // In unit-test customer settings tend to be null and that's okay
            var customerSettingsSingleton = customerSettings.TryInvoke();
            return customerSettingsSingleton?.Changed.ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(_ => Task.Run(RefreshAll).ObserveFaults());
        }

        /// <summary>
        /// Evaluates the predicate while holding _statesLock, so the check never runs while this
        /// class is adding or removing states.
        /// </summary>
        private bool AnyState(Func<IWorkerState, bool> withPredicate)
        {
            lock (_statesLock)
            {
                return WorkerStates.Any(withPredicate);
            }
        }
    }
}
