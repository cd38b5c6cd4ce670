/*
 * Cancels every pending manual upload when the user asks for it. ExecuteAsync records a click
 * metric and waits for manual-upload enumeration to be cancelled. It then publishes an
 * UploadCanceledEvent with the remaining byte and file counts, read before any rows are touched.
 * Next it hands the workers state machine two callbacks for BackupUploaderWorker. The async one
 * aborts each stored multipart upload, records funnel metrics and cancels the pending rows; the
 * other clears the worker's ManualUpload schedule items. Once that task completes, the batch is
 * flagged as canceled and its id is cleared.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.MultipartUpload;
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI.Commands
{
    public class CancelManualUploadsCommand : CommandBase
    {
        readonly IWorkersStateMachine _wsm;
        readonly IGlobalBackupTransferState _backupTransferState;
        readonly IEnumerationService _enumerationService;
        readonly IEventService _eventService;
        readonly IManualUploadDatabase _db;
        readonly IAbortMultipartUploadService _abortMultipartUploadService;
        readonly IHealthMetricService _healthMetricService;

        public CancelManualUploadsCommand(IWorkersStateMachine wsm, IGlobalBackupTransferState backupTransferState, IEnumerationService enumerationService, IEventService eventService, IManualUploadDatabase db, IHealthMetricService healthMetricService, IAbortMultipartUploadService abortMultipartUploadService)
        {
            _wsm = wsm;
            _backupTransferState = backupTransferState;
            _enumerationService = enumerationService;
            _eventService = eventService;
            _db = db;
            _healthMetricService = healthMetricService;
            _abortMultipartUploadService = abortMultipartUploadService;
        }

        /// <summary>
        /// Execute starts ExecuteAsync without awaiting it, so the command returns before
        /// cancellation is done; code that needs to know when it finishes must await ExecuteAsync
        /// directly.
        /// </summary>
        public override void Execute(object parameter) => ExecuteAsync();

        /// <summary>
        /// This command stops all manual backup uploads.
        /// </summary>
        public async Task ExecuteAsync()
        {
            App.AddBusinessMetric(BusinessMetrics.StatusClick, 1, "CancelUpload", "ManualUpload");

            await _enumerationService.CancelManualUploadEnumeration().ConfigureAwait(false);

            // The counts come from the live transfer stats before CancelPendingUpload runs below,
            // so the event reports what was still outstanding when the user cancelled.
            _eventService.Publish(new UploadCanceledEvent
            {
                RemainingBytes = _backupTransferState.Stats.RemainingBytes,
                RemainingCount = _backupTransferState.Stats.RemainingCount
            });

            // PauseSource.UserPaused is given as the reason for the interruption, and this method
            // does not continue until the task returned by Interrupt completes.
            await _wsm.Interrupt<BackupUploaderWorker>(PauseSource.UserPaused,
                async () =>
                {
                    var multipartUploads = _db.GetManualMultipartUploads();
                    foreach (var item in multipartUploads)
                    {
                        // The aborts run one at a time, each awaited before the next starts, and
                        // CancellationToken.None means no token can cut any of them short.
                        await _abortMultipartUploadService.TryAbortMultipartUpload(item.NodeId, item.UploadId, CancellationToken.None).ConfigureAwait(false);
                    }
                    // Runs before CancelPendingUpload, so the counts are taken from the rows as
                    // they stood before cancellation.
                    RecordUploadFunnelCanceledMetrics();
                    _db.CancelPendingUpload();
                }, worker => worker.CancelScheduleItems("ManualUpload")).ConfigureAwait(false);

            // These writes happen only after the interruption has finished, leaving the database
            // marked as having a canceled last batch and no current batch id.
            _db.LastBatchCanceled = true;
            _db.BatchId = null;
        }

        /// <summary>
        /// Adds at most two funnel metrics, each one only when its count is above zero: Waiting
        /// rows count as abandoned files, and rows in any of the four in-flight statuses count as
        /// abandoned uploads, both under TransferError.Canceled.
        /// </summary>
        private void RecordUploadFunnelCanceledMetrics()
        {
            var filesCanceled = _db.CountAll("ManualUpload", null, new[] { TransferStatus.Waiting });
            if (filesCanceled > 0)
            {
                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.FileAbandoned, TransferError.Canceled, filesCanceled);
            }

            var bytesCanceled = _db.CountAll("ManualUpload", null, new[] { TransferStatus.Processing, TransferStatus.Retrying, TransferStatus.MultipartUploadCompleting, TransferStatus.Completing });
            if (bytesCanceled > 0)
            {
                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.UploadAbandoned, TransferError.Canceled, bytesCanceled);
            }
        }
    }
}
