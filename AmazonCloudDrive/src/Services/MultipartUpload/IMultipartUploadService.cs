/*
 * Low-level contract for the multipart upload steps (initiate, upload a part, complete, query
 * progress and abort), each a cancellable call that returns its response wrapped in
 * AmazonHttpResponse.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.MultipartUpload.Model;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    public interface IMultipartUploadService
    {
        Task<AmazonHttpResponse<InitiateMultipartUploadResponse>> InitiateMultipartUpload(
            InitiateMultipartUploadRequest initiateMultipartUploadRequest, CancellationToken cancellationToken);

        /// <summary>
        /// Takes the overall upload record plus the per-part record, rather than a request object
        /// like initiate and complete.
        /// </summary>
        Task<AmazonHttpResponse<UploadPartResponse>> UploadPart(UploadRecord uploadRecord,
            MultipartUploadRecord multipartUploadRecord, CancellationToken cancellationToken);

        Task<AmazonHttpResponse<CompleteMultipartUploadResponse>> CompleteMultipartUpload(
            CompleteMultipartUploadRequest completeMultipartUploadRequest, CancellationToken cancellationToken);

        /// <summary>
        /// Progress and abort both identify the upload by node id and upload id.
        /// </summary>
        Task<AmazonHttpResponse<GetMultipartUploadProgressResponse>> GetMultipartUploadProgress(string nodeId,
            string uploadId, CancellationToken cancellationToken);

        Task<AmazonHttpResponse<AbortMultipartUploadResponse>> AbortMultipartUpload(string nodeId, string uploadId, CancellationToken cancellationToken);
    }
}
