/*
 * Tries to abort a multipart upload, identified by node id and upload id, and reports success as a
 * bool.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    public interface IAbortMultipartUploadService
    {
        Task<bool> TryAbortMultipartUpload(string nodeId, string uploadId, CancellationToken cancellationToken);
    }
}
