using System;

namespace Amazon.CloudDrive.Services.FileSystem
{
    /// <summary>
    /// The photo library enumerates one folder at a time: RequestedPath was asked for while
    /// CurrentEnumerationPath was still being enumerated.
    /// </summary>
    public class PhotoLibraryEnumerationInProgressException : InvalidOperationException
    {
        public PhotoLibraryEnumerationInProgressException(string requestedPath, string currentEnumerationPath)
            : base($"Cannot enumerate {requestedPath} while {currentEnumerationPath} is being enumerated")
        {
            RequestedPath = requestedPath;
            CurrentEnumerationPath = currentEnumerationPath;
        }

        public string RequestedPath { get; }

        public string CurrentEnumerationPath { get; }
    }
}
