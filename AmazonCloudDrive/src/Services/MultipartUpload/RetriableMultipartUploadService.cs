using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.MultipartUpload.Model;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    /// <summary>
    /// The IMultipartUploadService the app uses: every call of MultipartUploadService goes through
    /// the retry and back-off rules. A part is opened afresh from the file on each attempt, so
    /// parts are retried too.
    /// </summary>
    public sealed class RetriableMultipartUploadService : RetriableCloudDriveServiceBase, IMultipartUploadService
    {
        private readonly MultipartUploadService _base;

        public RetriableMultipartUploadService(MultipartUploadService @base, IAppSettings appSettings,
            Serilog.ILogger logger, INetworkDetector network, IAppStatus appStatus)
            : base(appSettings, logger, network, appStatus)
        {
            _base = @base ?? throw new ArgumentNullException(nameof(@base));
        }

        public Task<AmazonHttpResponse<InitiateMultipartUploadResponse>> InitiateMultipartUpload(
            InitiateMultipartUploadRequest initiateMultipartUploadRequest, CancellationToken cancellationToken) =>
            Retriable(() => _base.InitiateMultipartUpload(initiateMultipartUploadRequest, cancellationToken), cancellationToken);

        public Task<AmazonHttpResponse<UploadPartResponse>> UploadPart(UploadRecord uploadRecord,
            MultipartUploadRecord multipartUploadRecord, CancellationToken cancellationToken) =>
            Retriable(() => _base.UploadPart(uploadRecord, multipartUploadRecord, cancellationToken), cancellationToken);

        public Task<AmazonHttpResponse<CompleteMultipartUploadResponse>> CompleteMultipartUpload(
            CompleteMultipartUploadRequest completeMultipartUploadRequest, CancellationToken cancellationToken) =>
            Retriable(() => _base.CompleteMultipartUpload(completeMultipartUploadRequest, cancellationToken), cancellationToken);

        public Task<AmazonHttpResponse<GetMultipartUploadProgressResponse>> GetMultipartUploadProgress(string nodeId,
            string uploadId, CancellationToken cancellationToken) =>
            Retriable(() => _base.GetMultipartUploadProgress(nodeId, uploadId, cancellationToken), cancellationToken);

        public Task<AmazonHttpResponse<AbortMultipartUploadResponse>> AbortMultipartUpload(string nodeId, string uploadId,
            CancellationToken cancellationToken) =>
            Retriable(() => _base.AbortMultipartUpload(nodeId, uploadId, cancellationToken), cancellationToken);
    }
}
