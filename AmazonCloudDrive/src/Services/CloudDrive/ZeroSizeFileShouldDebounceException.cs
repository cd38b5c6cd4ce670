using System;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// An empty file is waited on, since it may still be being written.
    /// </summary>
    public class ZeroSizeFileShouldDebounceException : Exception
    {
        public ZeroSizeFileShouldDebounceException() : base("Zero size file, waiting for it to settle.")
        {
        }
    }
}
