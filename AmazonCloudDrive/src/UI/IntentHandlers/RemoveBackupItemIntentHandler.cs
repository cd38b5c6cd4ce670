/*
 * Removes a backup schedule after the user confirms a yes/no warning dialog. Abandoned-upload
 * metrics are taken from the upload database first. Then the schedule record is deleted. Only if
 * that deletion reports success does teardown follow: the folder watcher is dropped, enumeration
 * is cancelled, the schedule's open multipart uploads are aborted while the uploader worker is
 * interrupted, and the backup and upload tables are cleaned up.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.MultipartUpload;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.IntentHandlers;

public class RemoveBackupItemIntentHandler : AsyncIntentEventHandler<RemoveBackupItemIntent>
{
    public RemoveBackupItemIntentHandler(ISchedulesManager schedulesManager, IManualUploadDatabase manualUploadDatabase, IDriveWindowService driveWindowService, IBackupWatcherService backupWatcherService, IEnumerationService enumerationService, IWorkersStateMachine wsm, IHealthMetricService healthMetricService, IAbortMultipartUploadService abortMultipartUploadService)
    {
        _schedulesManager = schedulesManager;
        _manualUploadDatabase = manualUploadDatabase;
        _driveWindowService = driveWindowService;
        _backupWatcherService = backupWatcherService;
        _enumerationService = enumerationService;
        _wsm = wsm;
        _healthMetricService = healthMetricService;
        _abortMultipartUploadService = abortMultipartUploadService;
    }

    protected override async Task ExecuteAsync(RemoveBackupItemIntent value)
    {
        var item = value.Item;

        // Any result other than the positive button, such as "No" or closing the dialog, leaves
        // the schedule and its uploads untouched.
        var result = await _driveWindowService.ShowModalDialog(ds =>
            ds.ShowModalDialog(
                Strings.clouddrive_desktop_statuswindow_scheduletab_removebuttonwarningtitle,
                Strings.clouddrive_desktop_statuswindow_scheduletab_removebuttonwarningmessage,
                Strings.clouddrive_desktop_yes,
                Strings.clouddrive_desktop_no)).ConfigureAwait(false);

        if (result == DialogResult.PositiveActionClicked)
        {
            App.AddBusinessMetric(BusinessMetrics.NumOfDeletedSchedule, 1);
            var backupRecordToRemove = item.ToScheduleRecord();
            // The counts are read before any deletion or cleanup step runs, so they reflect the
            // schedule's rows as they stood when the user confirmed.
            RecordUploadFunnelCanceledMetrics(backupRecordToRemove.ScheduleId);
            // A false return skips all teardown below. The watcher, enumeration and pending
            // multipart uploads are then left as they were.
            if (_schedulesManager.DeleteScheduleRecord(backupRecordToRemove))
            {
                _backupWatcherService.RemoveFileSystemWatcherForPath(item.Path);
                // Enumeration is cancelled before the uploads are aborted, so no further files for
                // this schedule are queued by enumeration during the abort.
                await _enumerationService.CancelScheduleEnumeration(backupRecordToRemove).ConfigureAwait(false);
                // The uploader is interrupted with a user-paused source while the aborts run. Each
                // abort is awaited in turn and passed CancellationToken.None, so the loop itself
                // cannot be cancelled part way.
                await _wsm.Interrupt<BackupUploaderWorker>(PauseSource.UserPaused, async () =>
                {
                    foreach (var upload in _manualUploadDatabase.GetScheduledMultipartUploads(backupRecordToRemove.ScheduleId))
                    {
                        await _abortMultipartUploadService.TryAbortMultipartUpload(upload.NodeId, upload.UploadId, CancellationToken.None).ConfigureAwait(false);
                    }
                }).ConfigureAwait(false);
                // Table cleanup runs only after the interrupted block, including every abort
                // attempt, has completed.
                _manualUploadDatabase.CleanupBackupAndUploadsTable();
            }
        }
    }

    /// <summary>
    /// Splits the schedule's unfinished transfers into two funnel metrics, both pivoted on
    /// Canceled. Waiting rows count as FileAbandoned; Processing, Retrying,
    /// MultipartUploadCompleting and Completing rows count as UploadAbandoned. For example, 3
    /// waiting and 2 retrying rows emit FileAbandoned 3 and UploadAbandoned 2. A zero count emits
    /// nothing for that metric.
    /// </summary>
    private void RecordUploadFunnelCanceledMetrics(string scheduleId)
    {
        var waitingCount = _manualUploadDatabase.CountAll(scheduleId, transferStatus: new[] { TransferStatus.Waiting });
        if (waitingCount > 0)
        {
            _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.FileAbandoned,
                TransferError.Canceled, waitingCount);
        }

        var uploadingCount = _manualUploadDatabase.CountAll(scheduleId,
            transferStatus: new[]
            {
                TransferStatus.Processing, TransferStatus.Retrying, TransferStatus.MultipartUploadCompleting,
                TransferStatus.Completing
            });
        if (uploadingCount > 0)
        {
            _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.UploadAbandoned,
                TransferError.Canceled, uploadingCount);
        }
    }

    private readonly ISchedulesManager _schedulesManager;
    private readonly IManualUploadDatabase _manualUploadDatabase;
    private readonly IDriveWindowService _driveWindowService;
    private readonly IBackupWatcherService _backupWatcherService;
    private readonly IEnumerationService _enumerationService;
    private readonly IWorkersStateMachine _wsm;
    private readonly IAbortMultipartUploadService _abortMultipartUploadService;
    private readonly IHealthMetricService _healthMetricService;
}
