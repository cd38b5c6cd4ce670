using System;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The file is larger than the service accepts.
    /// </summary>
    public class FileSizeTooLargeException : Exception
    {
        public FileSizeTooLargeException() : base("The file is larger than the maximum upload size.")
        {
        }
    }
}
