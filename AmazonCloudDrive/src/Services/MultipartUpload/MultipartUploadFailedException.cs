using System;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    /// <summary>
    /// The service reports the multipart upload as failed.
    /// </summary>
    public class MultipartUploadFailedException : Exception
    {
        public MultipartUploadFailedException() : base("The multipart upload failed.")
        {
        }
    }
}
