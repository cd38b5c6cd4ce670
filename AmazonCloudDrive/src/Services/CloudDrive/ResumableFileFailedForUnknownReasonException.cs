using System;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The resumable upload is in a state the client does not know.
    /// </summary>
    public class ResumableFileFailedForUnknownReasonException : Exception
    {
        public ResumableFileFailedForUnknownReasonException(string message) : base(message)
        {
        }
    }
}
