/*
 * Fetches the progress of a multipart upload, identified by node id and upload id, as a progress
 * response.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.MultipartUpload.Model;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    public interface ICheckProgressService
    {
        Task<GetMultipartUploadProgressResponse> GetUploadStatus(string nodeId, string uploadId, CancellationToken cancellationToken);
    }
}
