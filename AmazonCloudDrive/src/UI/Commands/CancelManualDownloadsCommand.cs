/*
 * Cancels all manual downloads. It first records a status-click business metric. It then asks the
 * workers state machine to interrupt the manual downloader worker as a user pause, handing over
 * two callbacks: one cancels the pending download queue, the other calls the worker's Cancel.
 */
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.ManualDownload;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI.Commands
{
    /// <summary>
    /// Stops every manual download: cancels the running folder enumeration and the pending queue
    /// while the downloader worker is interrupted.
    /// </summary>
    public class CancelManualDownloadsCommand : CommandBase
    {
        readonly IWorkersStateMachine _wsm;
        readonly IManualDownloadDatabase _db;

        public CancelManualDownloadsCommand(IWorkersStateMachine wsm, IManualDownloadDatabase db)
        {
            _wsm = wsm;
            _db = db;
        }

        public override void Execute(object parameter) => ExecuteAsync();

        public async Task ExecuteAsync()
        {
            App.AddBusinessMetric(BusinessMetrics.StatusClick, 1, "CancelDownload", "ManualDownload");
            // ConfigureAwait(false) lets the continuation run off the UI thread, since nothing
            // after the interrupt touches the UI.
            await _wsm.Interrupt<ManualDownloaderWorker>(PauseSource.UserPaused,
                () => _db.CancelPendingDownload(), worker => worker.Cancel()).ConfigureAwait(false);
        }
    }
}
