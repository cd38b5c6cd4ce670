/*
 * Resumes every backup schedule at once. The pause state is cleared on all schedules, the
 * schedules are listed, and each one gets a quick scan with ForceScan set.
 */
using System;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.Intents;
using Autofac;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public sealed class ResumeAllBackupsIntentHandler : IntentEventHandler<ResumeAllBackupsIntent>
    {
        private readonly ISchedulesManager _schedulesManager;
        private readonly IBackupScannerService _backupScannerService;

        public ResumeAllBackupsIntentHandler(ISchedulesManager schedulesManager, IBackupScannerService backupScannerService)
        {
            _schedulesManager = schedulesManager ?? throw new ArgumentNullException(nameof(schedulesManager));
            _backupScannerService = backupScannerService ?? throw new ArgumentNullException(nameof(backupScannerService));
        }

        protected override void Execute(ResumeAllBackupsIntent value)
        {
            // The pause state is cleared before listing, so the scans are queued for schedules
            // that are already unpaused.
            _schedulesManager.UpdateSchedulesPauseState(false);
            var schedules = _schedulesManager.ListSchedules(false);
            foreach (var schedule in schedules)
            {
                // ForceScan is always true here, while the single-item resume sets it from the
                // record's IsPaused value.
                _backupScannerService.RequestScan(new BackupScanRequest(schedule, BackupScanType.QuickScan)
                { 
                    ForceScan = true
                });
            }
        }
    }
}
