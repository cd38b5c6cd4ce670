/*
 * Polls locally stored uploads whose multipart upload is completing, asks the service for each
 * one's completion status, and records the outcome. The run loop wakes on its poll interval or
 * when a completing-status transfer event arrives, at most once per two seconds. Each pass takes
 * up to ten records, hands each to ProcessCompletingRecord in turn, then prunes obsolete parts. An
 * upload the service still reports as completing gets its next retry pushed out by exponential
 * backoff. Any final status deletes its stored parts, clears the upload id, writes the status with
 * the node and publishes metrics, using two in-memory maps keyed by upload id that are cleared at
 * that point.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.MultipartUpload.Model;
using Amazon.CloudDrive.Workers;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    [UsedImplicitly]
    public class CheckProgressWorker : RunLoopWorker, IDisposable
    {
        private readonly IManualUploadDatabase _manualUploadDatabase;
        private readonly ICheckProgressService _checkProgressService;
        private readonly IClock _clock;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly ISchedulers _schedulers;
        private readonly IMultipartDatabase _multipartDatabase;
        private readonly INodeService _nodeService;
        /// <summary>
        /// Holds the subscription made in WireEvents so that Dispose can end it.
        /// </summary>
        private readonly CompositeDisposable _scope;
        /// <summary>
        /// An auto-reset event releases one wait and then resets, so several Set calls before the
        /// next wait collapse into a single wake-up.
        /// </summary>
        private readonly AutoResetEvent _pollingEvent;
        private readonly ExponentialBackoffStrategy _backoffStrategy;
        /// <summary>
        /// Counts completing-state polls per upload id. SaveBackoffTime raises the count, and it is
        /// removed once a final status is written. It lives only in memory, so a restart starts
        /// every upload at zero again.
        /// </summary>
        private ConcurrentDictionary<string, int> _retriesCountMap;
        /// <summary>
        /// Time of the first status check per upload id. It is written only when absent, so
        /// repeated Completing answers keep the original start used for the elapsed-time metric.
        /// </summary>
        private ConcurrentDictionary<string, DateTimeOffset> _checkStartTimeMap;
        /// <summary>
        /// Maximum records handled per pass; any further records wait for a later pass.
        /// </summary>
        public const int IterationRecordLimit = 10;

        public CheckProgressWorker(IAppSettings appSettings, TickTockTimer timer, ILogger logger,
            IManualUploadDatabase manualUploadDatabase, ICheckProgressService checkProgressService, IClock clock,
            ICloudDriveDatabase cloudDriveDatabase, ISchedulers schedulers, IMultipartDatabase multipartDatabase,
            INodeService nodeService, ITransferEventService transferEventService)
            : base(appSettings, timer, logger)
        {
            _manualUploadDatabase = manualUploadDatabase ?? throw new ArgumentNullException(nameof(manualUploadDatabase));
            _checkProgressService = checkProgressService ?? throw new ArgumentNullException(nameof(checkProgressService));
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
            _cloudDriveDatabase = cloudDriveDatabase ?? throw new ArgumentNullException(nameof(cloudDriveDatabase));
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
            _multipartDatabase = multipartDatabase ?? throw new ArgumentNullException(nameof(multipartDatabase));
            _nodeService = nodeService ?? throw new ArgumentNullException(nameof(nodeService));
            _scope = new CompositeDisposable();
            _pollingEvent = new AutoResetEvent(false);
            _retriesCountMap = new ConcurrentDictionary<string, int>();
            _checkStartTimeMap = new ConcurrentDictionary<string, DateTimeOffset>();
            // Polls back off from the minimum to the maximum wait once the minimum number of
            // retries has passed.
            _backoffStrategy = new ExponentialBackoffStrategy(() => appSettings.CheckProgressMinRetriesBeforeBackoff,
                () => TimeSpan.FromMilliseconds(appSettings.CheckProgressMinBackOffMilliseconds),
                () => TimeSpan.FromMilliseconds(appSettings.CheckProgressMaxBackOffMilliseconds));
            // Subscribing in the constructor means events raised before RunLoop starts still leave
            // the event set, so the first wait returns at once.
            WireEvents(transferEventService);
        }

        private void WireEvents(IObservable<ITransferEvent> transferEventService)
        {
            // Sample emits at most the latest matching event per two-second window. For example,
            // fifty completing events inside one window cause one Set.
            transferEventService
                .OfType<UploadStatusEvent>()
                .Where(e => e.Status == TransferStatus.MultipartUploadCompleting)
                .Sample(TimeSpan.FromSeconds(2), _schedulers.TimeBasedScheduler)
                .Subscribe(e => _pollingEvent.Set())
                .WithScope(_scope);
        }

        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.CheckProgress;

        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric =>
            HealthMetrics.WorkerRestartedTooManyTimes.CheckProgress;

        public override Action<Exception> UnhandledException { get; set; }

        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            // Setting the event on cancellation makes the wait return immediately instead of
            // sleeping out the poll interval. Disposing the registration when the loop exits
            // unhooks it.
            using var _ = cancellationToken.Register(() => _pollingEvent.Set());

            while (true)
            {
                // Whether the wait timed out or was signalled, the same work follows, so its
                // result is ignored.
                _pollingEvent.WaitOne(TimeSpan.FromSeconds(AppSettings.CheckProgressPollTimeInSeconds));
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                var completingMultipartUploads = _manualUploadDatabase.GetCompletingMultipartUploads(IterationRecordLimit);

                foreach (var completingRecord in completingMultipartUploads)
                {
                    // Records are awaited one at a time, so a slow status call delays the rest of
                    // the batch.
                    await ProcessCompletingRecord(completingRecord, cancellationToken).ConfigureAwait(false);
                }

                // Runs on every pass, even when no records were found.
                _multipartDatabase.TryDeleteObsoleteParts();
            }
        }

        /// <summary>
        /// Returns true when a final status was written or the check was rescheduled. Returns false
        /// when the record was errored early, the status string was unrecognised, or the node could
        /// not be found.
        /// </summary>
        public virtual async Task<bool> ProcessCompletingRecord([NotNull] UploadRecord completingRecord,
                                                                CancellationToken cancellationToken)
        {
            if (completingRecord == null)
            {
                throw new ArgumentNullException(nameof(completingRecord), "[NullGuard] completingRecord is null.");
            }

            Node node = null;
            var uploadId = completingRecord.UploadId;
            var nodeId = completingRecord.NodeId;

            // Without a node id the service cannot be queried, so the record is errored with no
            // node attached.
            if (nodeId == null)
            {
                completingRecord.UploadId = null;
                _manualUploadDatabase.UpdateStatus(completingRecord, TransferStatus.Errored, _clock.Now, TransferError.MultipartUploadFailed, RetryReason.None, null);
                return false;
            }

            // Without an upload id there is nothing to ask the service. The failure is written
            // only if the node is found; if it is missing, GetNode has already written
            // NodeNotFound.
            if (uploadId == null)
            {
                Logger.Error("MultipartUpload uploadId lost for file " + completingRecord.Path + " when completing");

                try
                {
                    node = await GetNode(completingRecord).ConfigureAwait(false);
                }
                catch (NodeNotFoundException)
                {
                    return false;
                }
                finally
                {
                    if (node != null)
                    {
                        _manualUploadDatabase.UpdateStatus(completingRecord, TransferStatus.Errored, _clock.Now, TransferError.MultipartUploadFailed, RetryReason.None, node);
                    }
                }

                return false;
            }

            if (!_checkStartTimeMap.ContainsKey(uploadId))
            {
                _checkStartTimeMap[uploadId] = _clock.Now;
            }

            var transferError = TransferError.None;
            MultipartUploadStatus multipartUploadStatus;
            string errorCode;

            try
            {
                // Null means the service returned a status string the parser did not recognise,
                // and the record has already been marked errored.
                var status = await GetUploadStatus(completingRecord, cancellationToken).ConfigureAwait(false);
                if (status == null)
                {
                    return false;
                }
                (multipartUploadStatus, errorCode) = status.Value;
            }
            catch (AmazonHttpResponseException e) when (e.StatusCode == HttpStatusCode.NotFound)
            {
                Logger.Information("Multipart upload for upload " + uploadId + " no longer existed when completing");
                multipartUploadStatus = MultipartUploadStatus.Failed;
                errorCode = "MultipartUploadNotFound";
            }

            TransferStatus newTransferStatus;
            
            switch (multipartUploadStatus)
            {
                // The local record says completing while the service says in progress, so the
                // mismatch is recorded as a precondition failure.
                case MultipartUploadStatus.InProgress:
                    Logger.Warning("Upload was waiting for completion but the service returned InProgress");
                    newTransferStatus = TransferStatus.Errored;
                    transferError = TransferError.PreconditionFailed;
                    break;

                // Only this case leaves the record completing. It schedules the next check and
                // keeps both maps, and it skips part deletion, the status write and metrics.
                case MultipartUploadStatus.Completing:
                    SaveBackoffTime(completingRecord);
                    return true;

                case MultipartUploadStatus.Succeeded:
                    newTransferStatus = TransferStatus.Completed;
                    // Fetches the node from the network so the local copy reflects the finished
                    // file. Failures are only logged.
                    await SaveNodeForSuccessfulUpload(nodeId).ConfigureAwait(false);
                    break;

                case MultipartUploadStatus.Failed:
                    newTransferStatus = TransferStatus.Errored;

                    // When the code parses, the out parameter sets transferError; a null or
                    // unknown code falls through to MultipartUploadUnknown.
                    if (errorCode != null && errorCode.TryParseErrorType(out transferError))
                    {
                        break;
                    }
                    Logger.Warning("Unknown completion error " + errorCode);
                    transferError = TransferError.MultipartUploadUnknown;
                    break;

                case MultipartUploadStatus.Aborted:
                    newTransferStatus = TransferStatus.Errored;
                    transferError = TransferError.MultipartUploadAlreadyAborted;
                    break;

                case MultipartUploadStatus.Expired:
                    newTransferStatus = TransferStatus.Errored;
                    transferError = TransferError.MultipartUploadExpired;
                    App.AddHealthMetric(HealthMetrics.MultipartUploads.Expired, 1);
                    break;

                default:
                    // Reached only for an enum value not listed above.
                    throw new Exception("Unreachable code prevented by parsing code above");
            }

            // Elapsed time from the first check to now. For example, a first check at T and a
            // final answer at T plus 3.25 s give 3250. It stays 0 when no start time is stored,
            // and the int cast truncates fractions.
            int connectionMilliseconds = 0;
            if (_checkStartTimeMap.TryGetValue(uploadId, out var uploadStartTime))
            {
                var uploadCheckResponseTime = _clock.Now - uploadStartTime;
                connectionMilliseconds = (int)uploadCheckResponseTime.TotalMilliseconds;
            }

            // Parts are deleted before UploadId is cleared because DeleteParts reads it; the
            // reverse order would pass null.
            DeleteParts(completingRecord);
            completingRecord.UploadId = null;

            try
            {
                node = await GetNode(completingRecord).ConfigureAwait(false);
            }
            catch (NodeNotFoundException)
            {
                return false;
            }
            finally
            {
                if (node != null)
                {
                    _manualUploadDatabase.UpdateStatus(completingRecord, newTransferStatus, _clock.Now, transferError, RetryReason.None, node);
                }

                _checkStartTimeMap.TryRemove(uploadId, out _);
                _retriesCountMap.TryRemove(uploadId, out _);
                PublishMetrics(multipartUploadStatus, completingRecord, connectionMilliseconds);
            }

            return true;
        }

        /// <summary>
        /// A status other than Succeeded increments the failure counters. Success records count,
        /// bytes and time, split into backup or regular uploads by IsAutoSave and tagged with a
        /// size pivot. It also adds business metrics split at 5368709120 bytes.
        /// </summary>
        private void PublishMetrics(MultipartUploadStatus uploadStatus, UploadRecord completingRecord, int timeInMilliseconds)
        {
            var contentType = completingRecord.GetContentType();

            if (uploadStatus != MultipartUploadStatus.Succeeded)
            {
                App.AddHealthMetric(HealthMetrics.MultipartUploads.CompletingFailed, 1, completingRecord.Path.ObfuscatePath());
                App.AddBusinessMetric(BusinessMetrics.MultipartUploadsFailed, 1, contentType);
            }
            else
            {
                // The pivot enum is picked from the record size using the two thresholds passed
                // in, and becomes a single dimension mapped to its own name.
                Enum pivotName = completingRecord.GetPivotNameByFileSize(52428800L, 5368709120L);
                var dimensions = new Dictionary<Enum, object> { { pivotName, pivotName.ToString() } };

                if (completingRecord.IsAutoSave())
                {
                    App.AddHealthMetricWithDimensions(HealthMetrics.BackupUploads.Count, 1, dimensions);
                    App.AddHealthMetricWithDimensions(HealthMetrics.BackupUploads.Success, 1, dimensions);
                    App.AddHealthMetricWithDimensions(HealthMetrics.BackupUploads.Bytes, completingRecord.Size, dimensions);
                    App.AddHealthMetricWithDimensions(HealthMetrics.BackupUploads.TimeInMilliseconds, timeInMilliseconds, dimensions);
                }
                else
                {
                    App.AddHealthMetricWithDimensions(HealthMetrics.Uploads.Count, 1, dimensions);
                    App.AddHealthMetricWithDimensions(HealthMetrics.Uploads.Success, 1, dimensions);
                    App.AddHealthMetricWithDimensions(HealthMetrics.Uploads.Bytes, completingRecord.Size,
                        dimensions);
                    App.AddHealthMetricWithDimensions(HealthMetrics.Uploads.TimeInMilliseconds, timeInMilliseconds,
                        dimensions);
                }

                var transferHealthMetricName = completingRecord.GetTransferHealthMetricName();
                // A size exactly equal to the threshold falls in the lower bucket because the test
                // is <=.
                var fileCountHealthMetricName = completingRecord.Size <= 5368709120L
                ? BusinessMetrics.MultipartUploadsCompletedTo5GB
                : BusinessMetrics.MultipartUploadsCompletedLargerThan5GiB;
                var transferRateHealthMetricName = completingRecord.Size <= 5368709120L
                ? BusinessMetrics.MultipartUploadsCompletionMillisecondsTo5GB
                : BusinessMetrics.MultipartUploadsCompletionMillisecondsLargerThan5GiB;

                App.AddHealthMetric(HealthMetrics.MultipartUploads.Completed, 1, completingRecord.Path.ObfuscatePath());

                App.AddBusinessMetric(fileCountHealthMetricName, 1, contentType, transferHealthMetricName);
                App.AddBusinessMetric(transferRateHealthMetricName, timeInMilliseconds, contentType, transferHealthMetricName);
                App.AddBusinessMetric(BusinessMetrics.MultipartUploadsCompleted, 1, contentType);
            }
        }

        /// <summary>
        /// Looks in the database first and goes to the network only when the node is absent there.
        /// On not found, it marks the record errored with RetryReason.Error and rethrows, so
        /// callers that catch the exception need not write a status.
        /// </summary>
        private async Task<Node> GetNode(UploadRecord completingRecord)
        {
            try
            {
                return await _nodeService.GetNode(completingRecord.NodeId, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            }
            catch (NodeNotFoundException e)
            {
                Logger.Warning(e, "Node {nodeId} was missing from DB and service when completing multipart upload", completingRecord.NodeId);
                _manualUploadDatabase.UpdateStatus(completingRecord, TransferStatus.Errored, _clock.Now, TransferError.NodeNotFound, RetryReason.Error, null);
                throw;
            }
        }

        /// <summary>
        /// Reads both ids from the record, so it must run before UploadId is cleared.
        /// </summary>
        private async Task<(MultipartUploadStatus, string)?> GetUploadStatus(UploadRecord completingRecord, CancellationToken cancellationToken)
        {
            var nodeId = completingRecord.NodeId;
            var uploadId = completingRecord.UploadId;

            var uploadStatusResponse = await GetUploadStatus(nodeId, uploadId, cancellationToken).ConfigureAwait(false);

            if (MultipartUploadStatusParser.TryParse(uploadStatusResponse.Status, out var uploadStatus))
            {
                string errorCode = uploadStatusResponse.UploadErrorDetails?.ErrorCode;
                return (uploadStatus, errorCode);
            }

            _manualUploadDatabase.UpdateStatus(completingRecord, TransferStatus.Errored, _clock.Now, TransferError.Unknown, RetryReason.None, null);
            App.AddHealthMetric(HealthMetrics.Fatal.UnknownCompletingStatusReceived, 1, null, LogEventLevel.Warning);
            return null;
        }

        /// <summary>
        /// Example: the first Completing answer finds no entry, calls GetBackOff(0) and stores 1;
        /// the next answer calls GetBackOff(1). The resulting NextRetry is persisted on the record.
        /// </summary>
        private void SaveBackoffTime(UploadRecord completingRecord)
        {
            if (!_retriesCountMap.TryGetValue(completingRecord.UploadId, out int retries))
            {
                retries = 0;
            }

            var delay = _backoffStrategy.GetBackOff(retries++);
            completingRecord.NextRetry = _clock.Now.Add(delay);
            _manualUploadDatabase.SaveUploadRecord(completingRecord);

            _retriesCountMap[completingRecord.UploadId] = retries;
        }

        /// <summary>
        /// Every exception is swallowed so that a failed fetch cannot stop the success status from
        /// being written.
        /// </summary>
        private async Task SaveNodeForSuccessfulUpload(string nodeId)
        {
            try
            {
                await _nodeService.GetNode(nodeId, NodeSource.Network).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Warning(e, "Failed to fetch node from the node service.");
            }
        }

        private async Task<GetMultipartUploadProgressResponse> GetUploadStatus(string nodeId, string uploadId, CancellationToken cancellationToken)
        {
            var uploadStatusResponse = await _checkProgressService.GetUploadStatus(nodeId, uploadId, cancellationToken).ConfigureAwait(false);
            return uploadStatusResponse;
        }

        /// <summary>
        /// Uses the record's current UploadId; the caller ignores the returned value.
        /// </summary>
        private int? DeleteParts(UploadRecord uploadRecord)
        {
            return _multipartDatabase.DeleteAllParts(uploadRecord.NodeId, uploadRecord.UploadId);
        }

        /// <summary>
        /// Ends the event subscription and frees the wait handle; it does not stop a running loop.
        /// </summary>
        public void Dispose()
        {
            _scope?.Dispose();
            _pollingEvent?.Dispose();
        }
    }
}
