using System;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The content stream cannot be read, so it cannot be uploaded.
    /// </summary>
    public class StreamNotReadableException : Exception
    {
        public StreamNotReadableException(string message) : base(message)
        {
        }
    }
}
