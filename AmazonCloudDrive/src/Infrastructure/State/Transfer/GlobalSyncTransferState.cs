/*
 * Keeps the global file-sync totals current, but only while the app is in sync mode. The sync
 * database is held in a Mutable wrapper and fetched with TryInvoke on every refresh. When sync
 * mode is off or no database is available, the stats are cleared instead of loaded. Besides the
 * base class's triggers, refreshes also follow root folder status events, retry-failed-sync-items
 * intents and throttled sync status events. The base constructor calls InternalWireEvents before
 * this constructor's body assigns the fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics.Xray;
using Amazon.CloudDrive.Diagnostics.Xray.Models;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.UI.Intents;
using Newtonsoft.Json.Linq;
using Serilog;
using JetBrains.Annotations;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer
{
    public sealed class GlobalSyncTransferState : GlobalTransferState, IGlobalSyncTransferState
    {
        private const string XRaySnippetName = "globalSyncState";

        /// <summary>
        /// Read through TryInvoke on each refresh rather than captured once; a null result means no
        /// database is available at that moment.
        /// </summary>
        private readonly Mutable<IFilesSyncDatabase> _db;
        private readonly IAppModeHandler _appModeHandler;

        public GlobalSyncTransferState(
            Mutable<IFilesSyncDatabase> db,
            [NotNull] IAppModeHandler appModeHandler,
            IObservable<ICloudDriveEvent> cloudDriveEvents,
            IObservable<ITransferEvent> transferEvents,
            TickTockTimer timer,
            IAppSettings appSettings,
            ISchedulers schedulers,
            Infrastructure.State.Workers.IWorkersStateMachine workersStateMachine,
            ILogger logger)
            : base(cloudDriveEvents, transferEvents, timer, appSettings, schedulers, workersStateMachine, logger)
        {
            Guard.ArgumentNotNull(db, nameof(db));
            Guard.ArgumentNotNull(appModeHandler, nameof(appModeHandler));
            _db = db;
            _appModeHandler = appModeHandler;
        }

        protected override void InternalRefresh()
        {
            IFilesSyncDatabase filesSyncDatabase;
            // Short-circuit order matters: the database is not fetched at all while sync mode is
            // off. In either failure case Clear empties Stats, and the base Refresh still calls
            // EvaluateState, which then yields Unknown.
            if (!_appModeHandler.IsSyncModeOn || (filesSyncDatabase = _db.TryInvoke()) == null)
            {
                Clear();
                return;
            }

            Stats.Update(filesSyncDatabase.GetGlobalStats());
        }

        protected override void InternalWireEvents(IObservable<ICloudDriveEvent> cloudDriveEvents,
            IObservable<ITransferEvent> transferEvent,
            ISchedulers schedulers,
            CompositeDisposable scope)
        {
            // Sync statuses are cast to TransferStatus so they can use the same "at or after
            // Canceled" filter as downloads. Throttle waits for two quiet seconds and emits only
            // the latest event, so many status changes produce one refresh.
            new[] { cloudDriveEvents.OfType<Services.FilesSync.Events.RootFolderStatusEvent>().ToUnit(),
                    cloudDriveEvents.OfType<RetryFailedSyncItemsIntent>().ToUnit(),
                    transferEvent.OfType<Services.FilesSync.Events.SyncStatusEvent>()
                        .Where(e => (TransferStatus)e.Status >= TransferStatus.Canceled)
                        .Throttle(TimeSpan.FromSeconds(2))
                        .ToUnit()
                    }
                .Merge()
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(_ => Refresh())
                .WithScope(scope);
        }

        /// <summary>
        /// Exact runtime type the base class matches when it adopts a worker state from the worker
        /// state machine.
        /// </summary>
        protected override Type TransferWorkerType => typeof(Services.FilesSync.SyncWorker);

        public override Task<IEnumerable<JObject>> CreateReportData()
        {
            // Produces a one-element report under the "globalSyncState" snippet name.
            return Task.FromResult(JObject.FromObject(new GlobalTransferStateReportModel(XRaySnippetName, this), XrayReporter.DefaultJsonSerializer).FromSingle());
        }
    }
}
