/*
 * Keeps the global manual-download totals current. The base class calls Refresh, which asks the
 * manual download database for global stats and then re-evaluates the aggregated state.
 * InternalWireEvents adds two refresh triggers to the base class's own: retry-errored-downloads
 * intents and download status events. The base constructor calls InternalWireEvents, so it runs
 * before this constructor's body. TransferWorkerType tells the base class which worker's pausable
 * state to adopt. CreateReportData serializes this state as a single diagnostics report object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics.Xray;
using Amazon.CloudDrive.Diagnostics.Xray.Models;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.UI.Intents;
using Newtonsoft.Json.Linq;
using Serilog;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer
{
    public sealed class GlobalDownloadTransferState : GlobalTransferState, IGlobalDownloadTransferState
    {
        private const string XRaySnippetName = "globalDownloadState";
        private readonly IManualDownloadDatabase _db;

        public GlobalDownloadTransferState(
            IManualDownloadDatabase db,
            IObservable<ICloudDriveEvent> cloudDriveEvents,
            IObservable<ITransferEvent> transferEvents,
            TickTockTimer timer,
            IAppSettings appSettings,
            ISchedulers schedulers,
            Infrastructure.State.Workers.IWorkersStateMachine workerStateMachine,
            ILogger logger)
            : base(cloudDriveEvents, transferEvents, timer, appSettings, schedulers, workerStateMachine, logger)
        {
            Guard.ArgumentNotNull(db, nameof(db));
            _db = db;
        }

        protected override void InternalRefresh()
        {
            // Loads the database's global counts into Stats; the base Refresh calls EvaluateState
            // right after this returns.
            Stats.Update(_db.GetGlobalStats());
        }

        protected override void InternalWireEvents(IObservable<ICloudDriveEvent> cloudDriveEvents,
            IObservable<ITransferEvent> transferEvent,
            ISchedulers schedulers,
            CompositeDisposable scope)
        {
            // Status events are kept only when their status is ordered at or after Canceled in
            // TransferStatus, and Throttle emits only after two seconds with no further such
            // event, so a burst of status changes causes one refresh.
            new[] { cloudDriveEvents.OfType<RetryErroredDownloadsIntent>().ToUnit(),
                transferEvent.OfType<Services.ManualDownload.DownloadStatusEvent>()
                    .Where(e => e.Status >= TransferStatus.Canceled)
                    .Throttle(TimeSpan.FromSeconds(2))
                    .ToUnit()
            }
            .Merge()
            .ObserveOn(schedulers.TaskpoolScheduler)
            .Subscribe(_ => Refresh())
            .WithScope(scope);
        }

        /// <summary>
        /// The base class compares each new worker's exact runtime type against this to pick the
        /// worker state it tracks.
        /// </summary>
        protected override Type TransferWorkerType => typeof(Services.ManualDownload.ManualDownloaderWorker);

        public override Task<IEnumerable<JObject>> CreateReportData()
        {
            // Wraps the single report object in a one-element sequence under the
            // "globalDownloadState" snippet name.
            return Task.FromResult(JObject.FromObject(new GlobalTransferStateReportModel(XRaySnippetName, this), XrayReporter.DefaultJsonSerializer).FromSingle());
        }

    }
}
