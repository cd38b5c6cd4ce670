using System;

namespace Amazon.CloudDrive.Services.FileSystem
{
    /// <summary>
    /// A failure while handling a file system event; the cause is the inner exception.
    /// </summary>
    public class FileSystemEventException : Exception
    {
        public FileSystemEventException() : base("A file system event could not be handled.")
        {
        }

        public FileSystemEventException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
