using Amazon.CloudDrive.Services.FileSystem.Model;
using JetBrains.Annotations;
using System;

namespace Amazon.CloudDrive.Services.FileSystem
{
    // Wrapper class for the asynchronous filesystem walk operation
    public sealed class WalkedFileSystemObject
    {
        /// <summary>
        /// All arguments are optional. When fso is given its Path wins over fsoPath, which is used
        /// only when fso is null; an entry carrying only an Exception may have no path at all.
        /// </summary>
        public WalkedFileSystemObject(IFileSystemObject fso = null, string fsoPath = null, Exception exception = null)
        {
            FileSystemObject = fso;
            FsoPath = fso?.Path ?? fsoPath;
            Exception = exception;
        }

        [CanBeNull]
        public IFileSystemObject FileSystemObject { get; }

        /// <summary>
        /// Store the root path for non-ignored WalkedFileSystemObjects, since we cannot rely on WalkedFileSystemObject.Path when the FileSystemObject is Ignored
        /// For non-ignored file system objects, we currently pass both FileSystemObject and FsoPath.
        /// </summary>
        [CanBeNull]
        public string FsoPath { get; }

        /// <summary>
        /// Stores the exception if the Walker reports an exception
        /// </summary>
        [CanBeNull]
        public Exception Exception { get; }
    }
}
