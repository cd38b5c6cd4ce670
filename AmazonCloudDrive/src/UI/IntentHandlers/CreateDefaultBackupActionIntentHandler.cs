/*
 * Turns a create-backup intent into a saved schedule, then starts the work for that schedule. The
 * intent's scheduled backup item becomes a schedule record, which is saved through the schedules
 * manager. Only after a successful save does the handler add a file system watcher for the local
 * path, record health and business metrics for the chosen options, and start an initial scan. The
 * scan is skipped when the record is paused. A missing item or a failed save ends handling
 * quietly, with no watcher, metrics or scan.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;
using Serilog;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class CreateDefaultBackupActionIntentHandler : IntentEventHandler<CreateDefaultBackupActionIntent>
    {
        private readonly ISchedulesManager _schedulesManager;
        private readonly IEnumerationService _enumerationService;
        private readonly IBackupScannerService _backupScannerService;
        private readonly IBackupWatcherService _backupWatcherService;
        private readonly ILogger _logger;

        public CreateDefaultBackupActionIntentHandler(
            ISchedulesManager schedulesManager,
            IEnumerationService enumerationService,
            IBackupScannerService backupScannerService,
            ILogger logger,
            IBackupWatcherService backupWatcherService
        )
        {
            _schedulesManager = schedulesManager;
            _enumerationService = enumerationService;
            _backupScannerService = backupScannerService;
            _backupWatcherService = backupWatcherService;
            _logger = logger;
        }

        protected override void Execute(CreateDefaultBackupActionIntent value)
        {
            var scheduledBackupItem = value.ScheduledBackupItem;
            // A null item returns before anything is logged or saved.
            if (scheduledBackupItem == null)
            {
                return;
            }

            _logger.Debug($"Create backup intent path: {scheduledBackupItem.Path}");

            // Built from the same item as the schedule record; it supplies the option values used
            // for the metrics and the scan flags.
            BackupItemInfo backupItemInfo = new BackupItemInfo(scheduledBackupItem);
            var scheduleRecord = scheduledBackupItem.ToScheduleRecord();
            // A false result returns here, so nothing is ever watched, measured or scanned for a
            // record that was not saved.
            if (!_schedulesManager.SaveScheduleRecord(scheduleRecord, ScheduleError.None))
            {
                return;
            }

            _backupWatcherService.AddFileSystemWatcherForPath(scheduleRecord.LocalPath);

            // Deduplication is reported as a 1/0 flag, while the filter and interval metrics count
            // one selection each.
            App.AddHealthMetric(HealthMetrics.Schedules.DeduplicationSelected,
                backupItemInfo.AvoidDuplicates ? 1 : 0);
            App.AddHealthMetricWithDimensions(backupItemInfo.ContentFilterSelected, 1);
            App.AddHealthMetricWithDimensions(backupItemInfo.IntervalOptionSelected, 1);
            App.AddBusinessMetric(
                BusinessMetrics.BackupIntervalSelected, 1, backupItemInfo.IntervalOptionSelected.ToString());
            App.AddBusinessMetric(
                BusinessMetrics.BackupDeduplicationSelected, backupItemInfo.AvoidDuplicates ? 1 : 0);
            App.AddBusinessMetric(BusinessMetrics.FileTypeSelected, 1, backupItemInfo.ContentFilterSelected.ToString());

            // Perform an initial scan of the new backup in the background
            if (!scheduleRecord.IsPaused)
            {
                // The scan request runs on a pool thread so Execute returns at once. The task is
                // never awaited, so ObserveFaults is chained onto it.
                Task.Run(() =>
                    {
                        // ForceScan is always set. DeferUploads is true for any interval other
                        // than Automatic, so a scheduled interval gets a quick scan whose uploads
                        // are deferred.
                        _backupScannerService.RequestScan(
                            new BackupScanRequest(
                                scheduleRecord, BackupScanType.QuickScan)
                            {
                                DeferUploads = backupItemInfo.IntervalOptionSelected !=
                                               BackupItemInterval.Automatic,
                                ForceScan = true
                            });
                    }
                ).ObserveFaults();
            }
        }
    }
}
