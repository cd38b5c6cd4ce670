using System;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    /// <summary>
    /// A part of a multipart upload could not be sent.
    /// </summary>
    public class MultipartUploadPartFailedException : Exception
    {
        public MultipartUploadPartFailedException() : base("A part of the multipart upload failed.")
        {
        }
    }
}
