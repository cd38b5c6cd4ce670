using System;

namespace Amazon.CloudDrive.Services.FileSystem
{
    /// <summary>
    /// The file or folder at Path exists but could not be read.
    /// </summary>
    public class FileOrFolderAccessException : UnauthorizedAccessException
    {
        public FileOrFolderAccessException(string path, string message, Exception innerException) : base(message, innerException)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
