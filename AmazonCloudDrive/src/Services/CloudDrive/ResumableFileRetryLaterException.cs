using System;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The service asks to try the resumable upload again later.
    /// </summary>
    public class ResumableFileRetryLaterException : Exception
    {
        public ResumableFileRetryLaterException(string message) : base(message)
        {
        }
    }
}
