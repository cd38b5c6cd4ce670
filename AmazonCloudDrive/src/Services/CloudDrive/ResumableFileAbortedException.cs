using System;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The resumable upload was given up; it starts again from the beginning.
    /// </summary>
    public class ResumableFileAbortedException : Exception
    {
        public ResumableFileAbortedException(string message) : base(message)
        {
        }
    }
}
