/*
 * Resumes one scheduled backup. The handler ignores a null item, an item that is not a scheduled
 * backup, or one that yields no schedule record. It then clears the schedule's pause state and
 * requests a quick scan for that record.
 */
using System;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Intents;
using Autofac;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ResumeBackupItemIntentHandler : IntentEventHandler<ResumeBackupItemIntent>
    {
        private readonly ISchedulesManager _schedulesManager;
        private readonly IBackupScannerService _backupScannerService;

        public ResumeBackupItemIntentHandler(ISchedulesManager schedulesManager, IBackupScannerService backupScannerService)
        {
            _schedulesManager = schedulesManager ?? throw new ArgumentNullException(nameof(schedulesManager));
            _backupScannerService = backupScannerService ?? throw new ArgumentNullException(nameof(backupScannerService));
        }

        protected override void Execute(ResumeBackupItemIntent value)
        {
            if (value.Item == null)
                return;

            // Unlike the pause handler, an empty ScheduleId is not rejected here.
            if (!value.Item.IsScheduledBackup || value.Item is not ScheduledBackupItem scheduledBackupItem) 
                return;

            if (scheduledBackupItem.ToScheduleRecord() is not { } record)
                return;

            _schedulesManager.UpdateSchedulePauseState(record, false);
            // ForceScan uses the record's IsPaused value as read after the update, so a record
            // that still reports paused gets a quick scan that is not forced.
            _backupScannerService.RequestScan(new BackupScanRequest(record, BackupScanType.QuickScan)
            {
                ForceScan = !record.IsPaused
            });
        }
    }
}
