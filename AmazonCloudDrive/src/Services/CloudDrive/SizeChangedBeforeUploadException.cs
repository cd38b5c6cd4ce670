using System;
using Amazon.CloudDrive.Database.ManualUpload;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The file on disk no longer has the size recorded for the upload.
    /// </summary>
    public class SizeChangedBeforeUploadException : Exception
    {
        public SizeChangedBeforeUploadException(UploadRecord uploadRecord) : base($"Size of {uploadRecord?.Path} changed before upload.")
        {
            UploadRecord = uploadRecord;
        }

        public UploadRecord UploadRecord { get; }
    }
}
