using System.IO;

namespace Amazon.CloudDrive.Services.FileSystem
{
    /// <summary>
    /// The path is gone, so whether it was a file or a folder can no longer be told.
    /// </summary>
    public class FileOrFolderNotFoundAndTypeUnknownException : FileNotFoundException
    {
        public FileOrFolderNotFoundAndTypeUnknownException(string path) : base($"File or folder not found: {path}", path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
