/*
 * Represents one photo library found on disk by its root path and library type. It decides which
 * directories under that root are content worth visiting: only paths whose part relative to the
 * root mentions Masters or Originals are kept.
 */
using System;
using System.IO;
using static Amazon.CloudDrive.App;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// An Apple Photo Library containing one or more photo masters or originals.
    /// </summary>
    public class MacPhotoLibrary : IPhotoLibrary
    {
        /// <summary>
        /// Absolute path of the library root. It is used both as a substring to match against and
        /// as the base for relative paths.
        /// </summary>
        private readonly string _photoLibraryPath;
        private readonly PhotoLibraryType _photoLibraryType;

        public MacPhotoLibrary(string photoLibraryPath, PhotoLibraryType photoLibraryType)
        {
            _photoLibraryPath = photoLibraryPath;
            _photoLibraryType = photoLibraryType;
        }

        /// <summary>
        /// Returns true for "skip" and false only for directories whose relative path names a
        /// Masters or Originals folder.
        /// </summary>
        public bool ShouldSkipDirectoryInPhotoLibrary(string fullPath)
        {
            // A null or empty path, or one that does not contain the library path anywhere, is
            // skipped outright.
            if (string.IsNullOrEmpty(fullPath) || !fullPath.Contains(_photoLibraryPath))
            {
                return true;
            }

            // Helper call that yields the part of fullPath below the library root; a null or empty
            // result is skipped below.
            var relativePath = PathUtility.MakeRelativePath(_photoLibraryPath, fullPath, true);
            if (string.IsNullOrEmpty(relativePath))
            {
                return true;
            }

            // This is a case-insensitive substring test over the whole relative path. For example,
            // "originals/0/A" and "Masters/2019" are both kept, as is anything nested deeper under
            // them.
            if (relativePath.Contains("Masters", StringComparison.OrdinalIgnoreCase) || relativePath.Contains("Originals", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        public string Path => _photoLibraryPath;

        /// <inheritdoc/>
        public PhotoLibraryType Type => _photoLibraryType;
    }
}
