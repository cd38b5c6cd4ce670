/*
 * Base for global transfer states that recompute their totals in response to events. The
 * constructor subscribes to the events in one CompositeDisposable and disposes that scope on
 * Dispose. Refresh runs on the task pool for transfer lifecycle events, subclass-specific events
 * and a periodic timer. Refresh lets only one run proceed at a time. It calls the subclass's
 * InternalRefresh to load Stats, then EvaluateState to derive the aggregated state, percentage and
 * summary. A separate subscription watches the worker state machine and adopts the first added
 * worker state whose worker type matches TransferWorkerType.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics.Xray;
using Amazon.CloudDrive.Diagnostics.Xray.Models;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Schedules;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer
{
    public abstract class GlobalTransferState : TransferState, IGlobalTransferState
    {
        private readonly ILogger _logger;

        private readonly IDisposable _subscriptions;

        /// <summary>
        /// Set at most once through the subscription below; while it is null, each collection
        /// change with new items is checked again.
        /// </summary>
        private IPausableWorkerState _workerState;

        /// <summary>
        /// Guard for Refresh used with Interlock.TryLock and Unlock; a call made while another
        /// refresh holds it is dropped, not queued.
        /// </summary>
        private long _refreshLock;

        protected abstract void InternalRefresh();

        protected abstract void InternalWireEvents(IObservable<ICloudDriveEvent> cloudDriveEvents,
            IObservable<ITransferEvent> transferEvent,
            ISchedulers schedulers,
            CompositeDisposable scope);

        [JsonIgnore]
        [CanBeNull]
        public IPausableWorkerState WorkerState
        {
            get { return _workerState; }
            private set { this.RaiseAndSetIfChanged(ref _workerState, value); }
        }

        protected abstract Type TransferWorkerType { get; }


        protected GlobalTransferState(IObservable<ICloudDriveEvent> cloudDriveEvents,
            IObservable<ITransferEvent> transferEvents,
            TickTockTimer timer,
            IAppSettings appSettings,
            ISchedulers schedulers,
            IWorkersStateMachine workersStateMachine,
            ILogger logger)
        {
            _logger = logger;
            // Subscriptions are created here, so subclass InternalWireEvents runs before the
            // subclass constructor assigns its own fields.
            _subscriptions = WireEvents(
                cloudDriveEvents,
                transferEvents,
                timer,
                appSettings,
                workersStateMachine,
                schedulers);
        }

        private IDisposable WireEvents(IObservable<ICloudDriveEvent> cloudDriveEvents,
            IObservable<ITransferEvent> transferEvents,
            TickTockTimer timer,
            IAppSettings appSettings,
            IWorkersStateMachine workersStateMachine,
            ISchedulers schedulers)
        {
            // Owns every subscription made below; disposing it in Dispose detaches from all event
            // sources and the timer.
            var scope = new CompositeDisposable();

            // total refresh when ...
            new[]
                {
                    cloudDriveEvents.OfType<TransferDatabaseRequerySuggestedEvent>().ToUnit(),
                    cloudDriveEvents.OfType<TransferCanceledEvent>().ToUnit(),
                    cloudDriveEvents.OfType<TransferStartedEvent>().ToUnit(),
                    cloudDriveEvents.OfType<TransferStoppedEvent>().ToUnit(),
                    cloudDriveEvents.OfType<TransferEnumeratingEvent>().ToUnit()
                }
                .Merge()
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(_ => Refresh())
                .WithScope(scope);


            // Subclass triggers are added to the same scope, so they are disposed together with
            // the base ones.
            InternalWireEvents(cloudDriveEvents, transferEvents, schedulers, scope);


            // check for updates every N seconds
            timer.TickEvery(() => TimeSpan.FromSeconds((double)appSettings.TransferStateAutoRefreshInSeconds), _ => Refresh())
                .WithScope(scope);

            // Attach to the worker state machine
            Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    h => workersStateMachine.WorkerStates.CollectionChanged += h,
                    h => workersStateMachine.WorkerStates.CollectionChanged -= h)
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Where(changedEvents => WorkerState == null && changedEvents.EventArgs.NewItems != null)
                .Select(changedEvents =>
                    changedEvents.EventArgs.NewItems.OfType<IPausableWorkerState>()
                        .FirstOrDefault(ws => ws.Worker.GetType() == TransferWorkerType))
                .Subscribe(workerState => WorkerState = workerState)
                .WithScope(scope);

            return scope;
        }

        public void Refresh()
        {
            // Events, the timer and direct callers can all call this concurrently; overlapping
            // requests are skipped with a debug log.
            if (!Interlock.TryLock(ref _refreshLock))
            {
                _logger.Debug("TransferState Refresh already in progress. Ignoring new Refresh request");
                return;
            }

            try
            {
                InternalRefresh();

                // Must follow InternalRefresh so the derived state reflects the newly loaded
                // stats.
                EvaluateState();
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, so a failed refresh does not propagate into
                // the Rx subscription or timer callback that invoked it.
                _logger.Error(e, "Failed to refresh and re-evaluate transfer state");
            }
            finally
            {
                // Released in finally so a failed refresh cannot block every later one.
                Interlock.Unlock(ref _refreshLock);
            }
        }

        public virtual void Clear()
        {
            Stats.Clear();
        }

        public virtual void ClearWithoutEventsTriggering()
        {
            Stats.ClearWithoutEventsTriggering();
        }

        public abstract Task<IEnumerable<JObject>> CreateReportData();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stats are emptied before the subscriptions are torn down.
                Clear();
                _subscriptions?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
