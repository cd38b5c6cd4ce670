/*
 * Changes the backup interval option of one backup item in response to a UI intent. ExecuteAsync
 * first records a health metric for the chosen option. If the option really changed, it stops the
 * schedule's running enumeration, suspends its uploads while the uploader worker is interrupted,
 * writes the new interval expression into the schedule record and saves it. After a successful
 * save it either stores the next upload time (for Never) or resets deferred uploads and forces a
 * quick scan. It then refreshes the item from the record.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ChangeBackupIntervalOptionIntentHandler : AsyncIntentEventHandler<ChangeBackupIntervalOptionIntent>
    {
        [AllowNull]
        private readonly IBackupScannerService _backupScannerService;
        
        [AllowNull]
        private readonly IManualUploadDatabase _manualUploadDatabase;
    
        [AllowNull]
        private readonly ISchedulesManager _schedulesManager;
        
        [AllowNull]
        private readonly IEnumerationService _enumerationService;
        
        [AllowNull]
        private readonly IWorkersStateMachine _wsm;

        /// <summary>
        /// Each dependency is checked by hand; a null argument throws ArgumentNullException naming
        /// that parameter.
        /// </summary>
        public ChangeBackupIntervalOptionIntentHandler([AllowNull] IBackupScannerService backupScannerService, [AllowNull] IManualUploadDatabase manualUploadDatabase, [AllowNull] ISchedulesManager schedulesManager, [AllowNull] IEnumerationService enumerationService, [AllowNull] IWorkersStateMachine wsm)
        {
            _backupScannerService = backupScannerService ??
                throw new  System.ArgumentNullException(nameof(backupScannerService));
            _manualUploadDatabase = manualUploadDatabase ??
                                    throw new System.ArgumentNullException(nameof(manualUploadDatabase));
            _schedulesManager = schedulesManager ??
                                throw new System.ArgumentNullException(nameof(schedulesManager));
            _enumerationService = enumerationService ??
                                  throw new System.ArgumentNullException(nameof(enumerationService));
            _wsm = wsm ?? throw new System.ArgumentNullException(nameof(wsm));
        }

        protected override async Task ExecuteAsync(ChangeBackupIntervalOptionIntent value)
        {
            // An intent without an item is ignored; no metric is recorded and nothing is changed.
            if (value.Item == null)
            {
                return;
            }

            var backupItem = value.Item;


            try
            {
                // The option is mapped to the metrics enum by its name. If that name has no
                // counterpart there, Enum.Parse throws and the catch only logs, so a metric
                // failure never stops the interval change. The metric is recorded even when the
                // option turns out to be unchanged.
                var intervalOptionMetric = (Pivots.IntervalOption) System.Enum.Parse(typeof(Pivots.IntervalOption), value.IntervalOption.ToString());
                App.AddHealthMetricWithPivot(HealthMetrics.CXSimplification.IntervalOption, intervalOptionMetric, 1, null);
            }
            catch
            {
                App.Logger.Error("Error recording health metrics for IntervalOption");
            }

            var intervalOption = backupItem.Interval.Option;
            var newIntervalOption = value.IntervalOption;
            // Selecting the option already in effect stops here, so no enumeration is cancelled
            // and no uploads are suspended.
            if (newIntervalOption == intervalOption)
            {
                return;
            }

            IScheduleRecord record = backupItem.ToScheduleRecord();
            // Enumeration is cancelled and uploads are suspended before the record is saved. The
            // suspend runs inside Interrupt while the BackupUploaderWorker is paused with
            // UserPaused as the source.
            await _enumerationService.CancelScheduleEnumeration(record).ConfigureAwait(false);
            await _wsm.Interrupt<BackupUploaderWorker>(PauseSource.UserPaused, () =>
            {
                _manualUploadDatabase.SuspendUploadsForSchedule(record.ScheduleId);
            }).ConfigureAwait(false);

            // The interval is built from the record and only its Option is replaced. If
            // ConvertToIntervalExpression returns null, the stored Interval becomes null.
            var interval = new BackupItemInterval(record) { Option = newIntervalOption };
            var schedule = (IMutableScheduleRecord)record;
            schedule.Interval = interval.ConvertToIntervalExpression()?.ToString();
            // Choosing a new interval also unpauses a paused schedule.
            if (record.IsPaused)
            {
                schedule.IsPaused = false;
            }
            bool saved = _schedulesManager.SaveScheduleRecord(record, Database.ScheduleError.None);

            // On a failed save the item is rebuilt from a record converted from its own current
            // state. The upload database and scanner are left untouched.
            if (!saved)
            {
                App.Logger.Error("Cannot change interval option for backup");
                backupItem.FromScheduleRecord(backupItem.ToScheduleRecord());
                return;
            }

            // For Never no scan is requested; only the next upload time is stored, computed from
            // the record as of now.
            if (newIntervalOption == IntervalOption.Never)
            {
                _manualUploadDatabase.SetNextUploadTimeForSchedule(record.ScheduleId, record.GetNextUploadTime(System.DateTimeOffset.Now));
                backupItem.FromScheduleRecord(record);
                return;
            }

            // For any other option, deferred uploads are reset and a forced quick scan is queued
            // with DeferUploads false.
            _manualUploadDatabase.ResetDeferredUploadsForSchedule(record.ScheduleId);
   
            _backupScannerService.RequestScan(new BackupScanRequest(record, BackupScanType.QuickScan){DeferUploads = false, ForceScan = true});

            // The item is refreshed from the saved record, so it shows the new option and the
            // cleared pause state.
            backupItem.FromScheduleRecord(record);
        }
    }
}
