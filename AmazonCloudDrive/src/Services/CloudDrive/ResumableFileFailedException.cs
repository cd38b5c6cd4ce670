using System;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The service failed the resumable upload of this content.
    /// </summary>
    public class ResumableFileFailedException : Exception
    {
        public ResumableFileFailedException(string message) : base(message)
        {
        }
    }
}
