using System;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    /// <summary>
    /// The service is still completing the multipart upload.
    /// </summary>
    public class MultipartUploadCompletionInProgressException : Exception
    {
        public MultipartUploadCompletionInProgressException() : base("The multipart upload is being completed.")
        {
        }
    }
}
