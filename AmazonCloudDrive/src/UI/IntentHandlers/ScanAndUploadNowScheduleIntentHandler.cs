/*
 * Starts an immediate backup for one schedule when the user asks to scan and upload now. It
 * records a click metric, resets the schedule's deferred uploads and queues a forced quick scan
 * with DeferUploads false.
 */
using System;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ScanAndUploadNowScheduleIntentHandler : IntentEventHandler<ScanAndUploadNowScheduleIntent>
    {
        [AllowNull]
        private readonly IBackupScannerService _backupScannerService;
        
        [AllowNull]
        private readonly IManualUploadDatabase _manualUploadDatabase;

        public ScanAndUploadNowScheduleIntentHandler([AllowNull] IBackupScannerService backupScannerService, [AllowNull] IManualUploadDatabase manualUploadDatabase)
        {
            _backupScannerService = backupScannerService ??
                throw new ArgumentNullException(nameof(backupScannerService));
            _manualUploadDatabase = manualUploadDatabase ??
                                    throw new ArgumentNullException(nameof(manualUploadDatabase));
        }

        protected override void Execute(ScanAndUploadNowScheduleIntent value)
        {
            // An intent with no item is ignored before any metric is recorded.
            if (value.Item == null)
            {
                return;
            }

            IScheduleRecord record = value.Item.ToScheduleRecord();
            App.AddBusinessMetric(BusinessMetrics.NumOfScanNowClick);
            // Deferred uploads are reset before the scan is requested, so uploads deferred
            // earlier, as well as those the scan finds, proceed without deferral.
            _manualUploadDatabase.ResetDeferredUploadsForSchedule(record.ScheduleId);
            _backupScannerService.RequestScan(new BackupScanRequest(record, BackupScanType.QuickScan){DeferUploads = false, ForceScan = true});
        }
    }
}
