/*
 * Uploads one file to cloud drive in a single request and reshapes the result into a node
 * response. UploadFile validates its arguments and builds an UploadRequest. The request either
 * creates a new node with POST or overwrites an existing one with PUT, and it is logged and sent
 * with the stream and MD5 through ICloudDriveService. UploadResponseToNodeResponse then copies the
 * upload response's metadata into an AmazonHttpResponse<Node>. On a 409 Conflict it substitutes
 * the node that already exists, so callers receive node data either way.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public sealed class SimpleUploader : ISimpleUploader
    {
        public SimpleUploader(ICloudDriveService service, ILogger logger)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));
            if (logger == null) throw new ArgumentNullException(nameof(logger));

            _service = service;
            _logger = logger;
        }

        public async Task<AmazonHttpResponse<Node>>
            UploadFile(
                IFileSystemObject fso,
                Stream stream,
                String md5,
                String parentNodeId,
                Boolean doOverwrite,
                [CanBeNull] String nodeId,
                CloudDriveConflictResolution conflictResolution,
                SuppressFileUpload? suppress,
                CancellationToken cancellationToken = default)
        {
            if (fso == null)
            {
                throw new ArgumentNullException(nameof(fso));
            }

            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (md5 == null)
            {
                throw new ArgumentNullException(nameof(md5));
            }

            if (parentNodeId == null)
            {
                throw new ArgumentNullException(nameof(parentNodeId));
            }

            // An overwrite needs both the flag and a target node. doOverwrite true with a null
            // nodeId still creates a new node via POST, with NodeId left null.
            var isOverwrite = doOverwrite && nodeId != null;

            // FileSize is taken from stream.Length, so the stream must support Length. Suppress
            // becomes the upper-cased enum name, or null when no suppression is given.
            var uploadRequest = new UploadRequest
            {
                Name = fso.Name,
                FileSize = stream.Length,
                ParentNodeId = parentNodeId,
                Kind = "FILE",
                NodeId = isOverwrite ? nodeId : null,
                Suppress = suppress?.ToString().ToUpperInvariant(),
                ConflictResolution = conflictResolution.GetServiceValue(),
                Method = isOverwrite ? HttpMethod.Put : HttpMethod.Post
            };

            if (isOverwrite)
            {
                // Each overwrite upload adds one to this health metric.
                App.AddHealthMetric(HealthMetrics.SimpleUploads.BackupUploadOverwrite, 1L);
            }

            _logger.Information("UploadingFile " + uploadRequest);

            var uploadResponse = await _service.UploadFile<UploadResponseNode>(uploadRequest, stream, md5, cancellationToken)
                .ConfigureAwait(false);

            // The upload result is converted even when it failed, so error fields reach the caller
            // inside the Node response.
            var nodeResponse = await UploadResponseToNodeResponse(uploadResponse)
                .ConfigureAwait(false);

            return nodeResponse ?? throw new InvalidOperationException();
        }

        private async Task<AmazonHttpResponse<Node>> UploadResponseToNodeResponse(AmazonHttpResponse<UploadResponseNode> uploadResponse)
        {
            // Request details, status code and error fields are copied unchanged. The upload node
            // is assigned directly as the Node data.
            var cloudNodeResponse = new AmazonHttpResponse<Node>
            {
                RequestUrl = uploadResponse.RequestUrl,
                RequestMethod = uploadResponse.RequestMethod,
                StatusCode = uploadResponse.StatusCode,
                ETag = uploadResponse.ETag,
                AmazonRequestId = uploadResponse.AmazonRequestId,
                Error = uploadResponse.Error,
                ErrorType = uploadResponse.ErrorType,
                ErrorDetails = uploadResponse.ErrorDetails,
                Data = uploadResponse.Data
            };

            // On conflict the response keeps its 409 status and error fields. Its data is replaced
            // by the existing node fetched through ConflictNodeId, so the caller can treat the
            // file as already uploaded.
            if (uploadResponse.StatusCode == HttpStatusCode.Conflict)
            {
                var conflictNodeId = uploadResponse.Data.ConflictNodeId;
                var existingNodeResponse = await _service.GetNode(conflictNodeId)
                    .ConfigureAwait(false);

                cloudNodeResponse.Data = existingNodeResponse.Data;
                _logger.Information($"UploadConflict error:{cloudNodeResponse.ErrorType}, conflictNodeId={conflictNodeId} " +
                    "has already been uploaded. Skip creating.");
            }

            // Name and id come from the original upload data, not from a node fetched after a
            // conflict.
            _logger.Information($"{uploadResponse.StatusCode}, FileName: {uploadResponse.Data?.Name}, " +
                $"NodeId: {uploadResponse.Data?.NodeId}");

            // Nodes whose creator is missing get CreatedBy set to CloudDriveDesktop; null data is
            // left untouched.
            if (cloudNodeResponse.Data != null && cloudNodeResponse.Data.CreatedBy == null)
            {
                cloudNodeResponse.Data.CreatedBy = "CloudDriveDesktop";
            }

            return cloudNodeResponse;
        }

        private readonly ILogger _logger;
        private readonly ICloudDriveService _service;
    }
}
