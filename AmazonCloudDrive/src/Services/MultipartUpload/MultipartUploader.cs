/*
 * Uploads a large file as numbered parts through IMultipartUploadService and tracks each part's
 * status through IPartCoordinator. A fresh upload is initiated on the service, stores the returned
 * node and upload ids on the UploadRecord, creates the part records and hands them to
 * SendPartsAndComplete. A resume skips the initiation and reuses the stored part records.
 * SendPartsAndComplete sends only the parts not yet Completed and saves each one as soon as it
 * succeeds; it then completes the upload, deletes the part records and reads the finished node
 * from the network.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.MultipartUpload.Model;
using Serilog;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    /// <summary>
    /// Uploads a large file in parts: starts the upload (a new node, or a new version of the
    /// record's node), sends every part not yet sent, a bounded number at a time, completes it and
    /// returns the node. The node and upload ids are kept on the record, so an interrupted upload
    /// resumes with the parts that are missing.
    /// </summary>
    public class MultipartUploader : IMultipartUploader
    {
        /// <summary>Part size used when the service names none.</summary>
        public const long DefaultPartSize = 16L * 1024 * 1024;

        /// <summary>The most parts one upload may have.</summary>
        public const int MaxPartCount = 10000;

        /// <summary>
        /// Holds the part records of each upload, looked up by node and upload id, which let an
        /// interrupted upload resume.
        /// </summary>
        private readonly IMultipartUploadService _service;
        private readonly IPartCoordinator _partCoordinator;
        private readonly INodeService _nodeService;
        private readonly IManualUploadDatabase _manualUploadDatabase;
        private readonly IAppSettings _appSettings;
        private readonly ILogger _logger;

        public MultipartUploader(IMultipartUploadService service, IPartCoordinator partCoordinator, INodeService nodeService,
            IManualUploadDatabase manualUploadDatabase, IAppSettings appSettings, ILogger logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _partCoordinator = partCoordinator ?? throw new ArgumentNullException(nameof(partCoordinator));
            _nodeService = nodeService ?? throw new ArgumentNullException(nameof(nodeService));
            _manualUploadDatabase = manualUploadDatabase ?? throw new ArgumentNullException(nameof(manualUploadDatabase));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// The service's part size when it names one; otherwise DefaultPartSize, raised so that the
        /// file needs no more than MaxPartCount parts.
        /// </summary>
        public static long GetPartSize(long totalSize, long servicePartSize)
        {
            // A positive service value wins even when the file would then need more than
            // MaxPartCount parts.
            if (servicePartSize > 0)
            {
                return servicePartSize;
            }
            // Ceiling division: 200 GiB (214748364800 bytes) gives 21474837, which is above
            // DefaultPartSize; 1 GiB gives 107375, so 16 MiB is used.
            return Math.Max(DefaultPartSize, (totalSize + MaxPartCount - 1) / MaxPartCount);
        }

        public async Task<Node> UploadFile(UploadRecord uploadRecord, bool overwrite, CancellationToken cancellationToken)
        {
            if (uploadRecord == null) throw new ArgumentNullException(nameof(uploadRecord));

            // With overwrite, PUT targets the record's node and sends no name or parent. Otherwise
            // POST creates a node named after the local file under ParentId, or under
            // DestinationNodeId when ParentId is null. ContentDate uses the round-trip "o" format.
            var request = new InitiateMultipartUploadRequest
            {
                Method = overwrite ? HttpMethod.Put : HttpMethod.Post,
                NodeId = overwrite ? uploadRecord.NodeId : null,
                Name = overwrite ? null : Path.GetFileName(uploadRecord.Path),
                ParentNodeId = overwrite ? null : uploadRecord.ParentId ?? uploadRecord.DestinationNodeId,
                FileSize = uploadRecord.Size,
                ContentDate = uploadRecord.ModifiedDate.ToString("o")
            };
            var initiated = (await _service.InitiateMultipartUpload(request, cancellationToken).ConfigureAwait(false))
                .ReturnOrThrowExceptionOnFailure().Data;

            // The ids must be on the record and saved before the parts exist, because
            // SendPartsAndComplete and a later ResumeOrUploadFile read them from the record.
            uploadRecord.NodeId = initiated.NodeId;
            uploadRecord.UploadId = initiated.UploadId;
            _manualUploadDatabase.SaveUploadRecord(uploadRecord);
            _logger.Information("Started multipart upload {UploadId} of {Path} as node {NodeId}", initiated.UploadId, uploadRecord.Path, initiated.NodeId);

            // Part boundaries follow GetPartSize, so a part size named by the service takes
            // precedence over the default.
            var parts = _partCoordinator.CreateParts(initiated.NodeId, initiated.UploadId, uploadRecord.Size,
                GetPartSize(uploadRecord.Size, initiated.PartSize));
            return await SendPartsAndComplete(uploadRecord, parts, cancellationToken).ConfigureAwait(false);
        }

        public async Task<Node> ResumeFile(UploadRecord uploadRecord, CancellationToken cancellationToken)
        {
            if (uploadRecord == null) throw new ArgumentNullException(nameof(uploadRecord));

            // Completed parts stay in this list so the log can show progress; SendPartsAndComplete
            // skips them.
            var parts = _partCoordinator.GetParts(uploadRecord.NodeId, uploadRecord.UploadId).ToList();
            _logger.Information("Resuming multipart upload {UploadId} of {Path}: {Left} of {Count} parts left", uploadRecord.UploadId,
                uploadRecord.Path, parts.Count(p => p.Status != TransferStatus.Completed), parts.Count);
            return await SendPartsAndComplete(uploadRecord, parts, cancellationToken).ConfigureAwait(false);
        }

        public Task<Node> ResumeOrUploadFile(UploadRecord uploadRecord, bool overwrite, CancellationToken cancellationToken)
        {
            if (uploadRecord == null) throw new ArgumentNullException(nameof(uploadRecord));

            // An upload stopped after initiation but before its parts were created has ids but no
            // parts, so it starts over with a new initiation.
            var resumable = uploadRecord.UploadId != null && uploadRecord.NodeId != null &&
                            _partCoordinator.GetParts(uploadRecord.NodeId, uploadRecord.UploadId).Any();
            return resumable ? ResumeFile(uploadRecord, cancellationToken) : UploadFile(uploadRecord, overwrite, cancellationToken);
        }

        private async Task<Node> SendPartsAndComplete(UploadRecord uploadRecord, IList<MultipartUploadRecord> parts,
            CancellationToken cancellationToken)
        {
            // A setting of 0 or less still allows one part at a time.
            using (var slots = new SemaphoreSlim(Math.Max(1, _appSettings.MultipartUploadMaxNumberOfConcurrentParts)))
            {
                // ToList starts every send at once, so the semaphore and not the loop bounds how
                // many run. Each part is marked Completed and saved on its own, so a failure
                // midway keeps the finished parts for a resume.
                var sends = parts.Where(p => p.Status != TransferStatus.Completed).Select(async part =>
                {
                    await slots.WaitAsync(cancellationToken).ConfigureAwait(false);
                    try
                    {
                        (await _service.UploadPart(uploadRecord, part, cancellationToken).ConfigureAwait(false))
                            .ReturnOrThrowExceptionOnFailure();
                        part.Status = TransferStatus.Completed;
                        _partCoordinator.UpdateParts(new[] { part });
                    }
                    finally
                    {
                        slots.Release();
                    }
                }).ToList();
                // If any send throws, WhenAll rethrows and the upload is never completed, so its
                // part records stay in place.
                await Task.WhenAll(sends).ConfigureAwait(false);
            }

            (await _service.CompleteMultipartUpload(new CompleteMultipartUploadRequest(uploadRecord.NodeId, uploadRecord.UploadId),
                cancellationToken).ConfigureAwait(false)).ReturnOrThrowExceptionOnFailure();
            // Part records are dropped only after the completion call has gone through.
            _partCoordinator.DeleteAllParts(uploadRecord.NodeId, uploadRecord.UploadId);

            return await _nodeService.GetNode(uploadRecord.NodeId, NodeSource.Network).ConfigureAwait(false);
        }
    }
}
