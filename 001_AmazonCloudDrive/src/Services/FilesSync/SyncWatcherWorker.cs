using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Workers;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// Watches the sync folder while it runs and asks for a scan of the folder of every path that
    /// is created, changed, renamed or deleted there.
    /// </summary>
    public class SyncWatcherWorker : RunLoopWorker
    {
        private readonly IFolderScannerService _folderScanner;
        private readonly ICustomerSettings _customerSettings;

        public SyncWatcherWorker(IAppSettings appSettings, TickTockTimer timer, ILogger logger, IFolderScannerService folderScanner, ICustomerSettings customerSettings)
            : base(appSettings, timer, logger)
        {
            _folderScanner = folderScanner;
            _customerSettings = customerSettings;
        }

        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.SyncWatcher;

        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.SyncWatcher;

        public override Action<Exception> UnhandledException { get; set; }

        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            using var watcher = new FileSystemWatcher(_customerSettings.SyncPath) { IncludeSubdirectories = true };
            FileSystemEventHandler onChange = (_, e) => _folderScanner.RequestScan(new FolderScanRequest(Path.GetDirectoryName(e.FullPath)));
            watcher.Created += onChange;
            watcher.Changed += onChange;
            watcher.Deleted += onChange;
            watcher.Renamed += (_, e) => onChange(watcher, e);
            watcher.EnableRaisingEvents = true;

            try
            {
                await Task.Delay(Timeout.Infinite, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
