using System;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    /// <summary>
    /// The multipart upload was completed before.
    /// </summary>
    public class MultipartUploadAlreadyCompletedException : Exception
    {
        public MultipartUploadAlreadyCompletedException() : base("The multipart upload is already completed.")
        {
        }
    }
}
