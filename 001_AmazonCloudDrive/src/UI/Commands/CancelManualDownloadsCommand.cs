using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualDownload;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI.Commands
{
    /// <summary>
    /// Stops every manual download: stops the node walk, reports what was left and cancels the
    /// pending rows while the downloader worker is interrupted.
    /// </summary>
    public class CancelManualDownloadsCommand : CommandBase
    {
        readonly IWorkersStateMachine _wsm;
        readonly IGlobalDownloadTransferState _downloadTransferState;
        readonly IManualDownloadService _downloadService;
        readonly IEventService _eventService;
        readonly IManualDownloadDatabase _db;

        public CancelManualDownloadsCommand(IWorkersStateMachine wsm, IGlobalDownloadTransferState downloadTransferState, IManualDownloadService downloadService, IEventService eventService, IManualDownloadDatabase db)
        {
            _wsm = wsm;
            _downloadTransferState = downloadTransferState;
            _downloadService = downloadService;
            _eventService = eventService;
            _db = db;
        }

        public override void Execute(object parameter) => ExecuteAsync();

        public async Task ExecuteAsync()
        {
            App.AddBusinessMetric(BusinessMetrics.StatusClick, 1, "CancelDownload", "ManualDownload");

            // The walk is stopped first so no new rows are queued while the pending ones are canceled.
            _downloadService.Cancel();

            _eventService.Publish(new DownloadCanceledEvent
            {
                RemainingBytes = _downloadTransferState.Stats.RemainingBytes,
                RemainingCount = _downloadTransferState.Stats.RemainingCount
            });

            await _wsm.Interrupt<ManualDownloaderWorker>(PauseSource.UserPaused, () => _db.CancelPendingDownload()).ConfigureAwait(false);
        }
    }
}
