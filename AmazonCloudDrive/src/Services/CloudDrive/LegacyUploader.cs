/*
 * Uploads a local file and hands back the resulting cloud node. It takes one of three routes in a
 * fixed order: overwrite a known node, resume an upload the service holds for the same local id,
 * or create a new node. Before resuming it asks the service for the upload's state, which may
 * finish the work without sending any bytes or throw when the state rules out an upload. Every
 * route except that finished resume passes its answer through ToNodeResponse, which turns a name
 * conflict into the node already present.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Uploads one file through the content endpoint: over an existing node when overwriting,
    /// continuing a resumable upload keyed by the local id when the service holds one, or as a new
    /// node. A name conflict yields the node that already exists.
    /// </summary>
    public sealed class LegacyUploader : ILegacyUploader
    {
        private readonly ICloudDriveService _service;
        private readonly ILogger _logger;

        public LegacyUploader(ICloudDriveService service, ILogger logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<AmazonHttpResponse<Node>> UploadFile(IFileSystemObject fso, HashStream stream, string md5,
            string parentNodeId, bool tryResume, [CanBeNull] string localId, [CanBeNull] string nodeId,
            DateTimeOffset? retryTimerStart, bool allowOverwrite, bool doOverwrite, bool enforceContentVersion,
            int previousContentVersion, CloudDriveConflictResolution conflictResolution, SuppressFileUpload? suppress,
            CancellationToken cancellationToken, bool throwOnIgnored)
        {
            // md5 is checked up front because it goes into the metadata and into each upload
            // route.
            if (fso == null) throw new ArgumentNullException(nameof(fso));
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (md5 == null) throw new ArgumentNullException(nameof(md5));

            // This metadata is used by the overwrite and create routes only; a resume sends the
            // state the service returned instead. Size is the length of the whole stream.
            var metadata = new CloudDriveFileMetadata
            {
                Name = fso.Name,
                Md5 = md5,
                Size = stream.Length,
                ConflictResolution = conflictResolution.GetServiceValue(),
                Parents = parentNodeId == null ? null : new System.Collections.Generic.List<string> { parentNodeId },
                ClientProperties = new ClientProperties { DateCreated = fso.CreatedDate, DateUpdated = fso.ModifiedDate }
            };

            AmazonHttpResponse<LegacyUploadResponseNode> response;
            // Overwriting wins over resuming whenever both flags are set and a node id is known,
            // even if a resumable upload exists.
            if (allowOverwrite && doOverwrite && nodeId != null)
            {
                _logger.Information("Overwriting node {NodeId} with {Path}", nodeId, fso.Path);
                response = await _service.OverwriteFile<LegacyUploadResponseNode>(metadata, nodeId, stream, md5,
                    enforceContentVersion, previousContentVersion, cancellationToken).ConfigureAwait(false);
            }
            else if (tryResume && localId != null &&
                     await GetResumeState(localId, md5).ConfigureAwait(false) is { } resumeState)
            {
                // A completed upload with the same MD5 needs no bytes. The node is fetched and
                // returned as is, so this path skips conflict handling and throwOnIgnored.
                if (resumeState.IsCompleted(md5))
                {
                    return await _service.GetNode(resumeState.Data.NodeId).ConfigureAwait(false);
                }
                _logger.Information("Resuming upload of {Path} at byte {Offset}", fso.Path, resumeState.Data.ReceivedBytes);
                response = await _service.ResumeFile<LegacyUploadResponseNode>(resumeState.Data, stream, md5, cancellationToken)
                    .ConfigureAwait(false);
            }
            else
            {
                response = await _service.CreateFile<LegacyUploadResponseNode>(metadata, stream, localId, suppress, cancellationToken)
                    .ConfigureAwait(false);
            }

            return await ToNodeResponse(response, fso, throwOnIgnored).ConfigureAwait(false);
        }

        /// <summary>
        /// The resume state to continue from, or null to upload afresh (nothing held, or it
        /// expired). States that forbid an upload now throw.
        /// </summary>
        private async Task<AmazonHttpResponse<GetNodeResumeResponse>> GetResumeState(string localId, string md5)
        {
            var state = await _service.GetNodeResume(localId, CloudDriveIdType.LocalId).ConfigureAwait(false);
            // The checks run in this order and the first match decides. Nothing held or an expired
            // state means a fresh upload; retry-later, completing and failed states throw;
            // resumable or completed states are returned.
            if (state.StatusCode == HttpStatusCode.NotFound || state.IsResumeExpired())
            {
                return null;
            }
            if (state.IsRetryLater())
            {
                throw new ResumableFileRetryLaterException($"Resumable upload {localId} asks to retry later.");
            }
            if (state.IsCompleting(md5))
            {
                throw new ResumableFileCompletingException($"Resumable upload {localId} is completing.");
            }
            if (state.IsFailed(md5))
            {
                throw new ResumableFileFailedException($"Resumable upload {localId} failed.");
            }
            if (state.IsResumable(md5) || state.IsCompleted(md5))
            {
                return state;
            }
            // A successful lookup in a state that none of the checks above recognises throws. Any
            // other answer, such as an error status other than 404, returns null and falls back to
            // a fresh upload.
            if (state.IsSuccessStatusCode && state.IsInUnknownResumableState())
            {
                throw new ResumableFileFailedForUnknownReasonException($"Resumable upload {localId} is in state {state.Data?.UploadState}.");
            }
            return null;
        }

        private async Task<AmazonHttpResponse<Node>> ToNodeResponse(AmazonHttpResponse<LegacyUploadResponseNode> response,
            IFileSystemObject fso, bool throwOnIgnored)
        {
            // Copies every field so the caller sees the upload's status, ids and errors under the
            // Node type.
            var nodeResponse = new AmazonHttpResponse<Node>
            {
                RequestUrl = response.RequestUrl,
                RequestMethod = response.RequestMethod,
                StatusCode = response.StatusCode,
                ETag = response.ETag,
                AmazonRequestId = response.AmazonRequestId,
                Error = response.Error,
                ErrorType = response.ErrorType,
                ErrorDetails = response.ErrorDetails,
                Data = response.Data
            };

            // On a name conflict the node already there is fetched and returned in place of the
            // upload's data, or reported as ignored when the caller asks for that.
            if (response.StatusCode == HttpStatusCode.Conflict && response.Data?.ConflictNodeId != null)
            {
                // The fetched node's data replaces the upload data whatever that lookup returned,
                // while the status stays 409.
                var existing = await _service.GetNode(response.Data.ConflictNodeId).ConfigureAwait(false);
                nodeResponse.Data = existing.Data;
                _logger.Information("Upload conflict for {Path}: node {NodeId} already exists", fso.Path, response.Data.ConflictNodeId);
                if (throwOnIgnored)
                {
                    // Raised only after the log line, so the conflict is recorded whether or not
                    // the caller asked for an exception.
                    throw new FileIgnoredException($"{fso.Path} is already in the cloud.", existing.Data);
                }
            }

            return nodeResponse;
        }
    }
}
