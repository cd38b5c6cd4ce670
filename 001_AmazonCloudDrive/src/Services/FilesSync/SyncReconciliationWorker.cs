using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Workers;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// Brings the sync folder and the cloud back in line: every SyncReconciliationPollIntervalInSeconds
    /// it asks for a cloud scan and a scan of the whole sync folder, so changes the watchers
    /// missed are found.
    /// </summary>
    public class SyncReconciliationWorker : RunLoopWorker
    {
        private readonly ICloudDriveScannerService _cloudScanner;
        private readonly IFolderScannerService _folderScanner;
        private readonly ICustomerSettings _customerSettings;

        public SyncReconciliationWorker(IAppSettings appSettings, TickTockTimer timer, ILogger logger, ICloudDriveScannerService cloudScanner, IFolderScannerService folderScanner, ICustomerSettings customerSettings)
            : base(appSettings, timer, logger)
        {
            _cloudScanner = cloudScanner;
            _folderScanner = folderScanner;
            _customerSettings = customerSettings;
        }

        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.SyncReconciliation;

        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.SyncReconciliation;

        public override Action<Exception> UnhandledException { get; set; }

        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    _cloudScanner.RequestScan();
                    _folderScanner.RequestScan(new FolderScanRequest(_customerSettings.SyncPath));
                    await Task.Delay(TimeSpan.FromSeconds(AppSettings.SyncReconciliationPollIntervalInSeconds), cancellationToken).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
