/*
 * Higher-level uploader that sends a whole file by multipart upload, resumes one, or does either
 * through ResumeOrUploadFile, returning the resulting node.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    public interface IMultipartUploader
    {
        Task<Node> UploadFile(UploadRecord uploadRecord, bool overwrite, CancellationToken cancellationToken);

        /// <summary>
        /// Takes no overwrite flag, unlike the other two methods.
        /// </summary>
        Task<Node> ResumeFile(UploadRecord uploadRecord, CancellationToken cancellationToken);

        Task<Node> ResumeOrUploadFile(UploadRecord uploadRecord, bool overwrite, CancellationToken cancellationToken);
    }
}
