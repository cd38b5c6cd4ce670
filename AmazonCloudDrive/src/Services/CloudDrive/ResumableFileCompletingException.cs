using System;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The service is still joining the content of the resumable upload.
    /// </summary>
    public class ResumableFileCompletingException : Exception
    {
        public ResumableFileCompletingException(string message) : base(message)
        {
        }
    }
}
