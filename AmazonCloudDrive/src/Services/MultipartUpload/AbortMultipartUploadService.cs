using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    /// <summary>
    /// Cancels a multipart upload on the service and drops the parts kept for it.
    /// </summary>
    public class AbortMultipartUploadService : IAbortMultipartUploadService
    {
        private readonly IMultipartUploadService _multipartUploadService;
        private readonly IPartCoordinator _partCoordinator;
        private readonly ILogger _logger;

        public AbortMultipartUploadService(IMultipartUploadService multipartUploadService, IPartCoordinator partCoordinator, ILogger logger)
        {
            _multipartUploadService = multipartUploadService ?? throw new ArgumentNullException(nameof(multipartUploadService));
            _partCoordinator = partCoordinator ?? throw new ArgumentNullException(nameof(partCoordinator));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// True when the service ended the upload or no longer knows it (404); the local parts are
        /// dropped in both cases. Any other failure leaves them and answers false.
        /// </summary>
        public async Task<bool> TryAbortMultipartUpload(string nodeId, string uploadId, CancellationToken cancellationToken)
        {
            if (nodeId == null || uploadId == null)
            {
                return false;
            }
            try
            {
                var response = await _multipartUploadService.AbortMultipartUpload(nodeId, uploadId, cancellationToken).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.NotFound)
                {
                    _logger.Warning("Abort of multipart upload {UploadId} failed: {Response}", uploadId, response);
                    return false;
                }
                _partCoordinator.DeleteAllParts(nodeId, uploadId);
                return true;
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _logger.Warning(e, "Abort of multipart upload {UploadId} failed", uploadId);
                return false;
            }
        }
    }
}
