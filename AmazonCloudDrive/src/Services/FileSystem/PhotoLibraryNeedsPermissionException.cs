using System;

namespace Amazon.CloudDrive.Services.FileSystem
{
    /// <summary>
    /// The photo library at CurrentEnumerationPath cannot be read until the user grants access.
    /// </summary>
    public class PhotoLibraryNeedsPermissionException : Exception
    {
        public PhotoLibraryNeedsPermissionException(string currentEnumerationPath)
            : base($"Photo library access is needed to enumerate {currentEnumerationPath}")
        {
            CurrentEnumerationPath = currentEnumerationPath;
        }

        public string CurrentEnumerationPath { get; }
    }
}
