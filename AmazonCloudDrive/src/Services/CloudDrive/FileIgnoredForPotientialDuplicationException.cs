using System;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The file is skipped because it may duplicate one another client uploaded.
    /// </summary>
    public class FileIgnoredForPotientialDuplicationException : Exception
    {
        public FileIgnoredForPotientialDuplicationException(string message) : base(message)
        {
        }
    }
}
