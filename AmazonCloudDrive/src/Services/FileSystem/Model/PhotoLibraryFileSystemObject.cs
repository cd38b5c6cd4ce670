/*
 * Adds photo library data to a local file system object: the library path and an optional edited
 * file path.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.FileSystem.Model
{
    [ExcludeFromCodeCoverage]
    public class PhotoLibraryFileSystemObject : LocalFileSystemObject
    {
        public PhotoLibraryFileSystemObject() { }

        /// <summary>
        /// Copies only path, type, dates, hidden flag and size from the source; temporary, package
        /// and attribute values keep their defaults, and EditedFilePath stays unset.
        /// </summary>
        public PhotoLibraryFileSystemObject(LocalFileSystemObject localFileSystemObject, string photoLibraryPath)
        {
            if (localFileSystemObject == null) throw new ArgumentNullException(nameof(localFileSystemObject));
            if (photoLibraryPath == null) throw new ArgumentNullException(nameof(photoLibraryPath));

            Path = localFileSystemObject.Path;
            TargetType = localFileSystemObject.TargetType;
            CreatedDate = localFileSystemObject.CreatedDate;
            ModifiedDate = localFileSystemObject.ModifiedDate;
            IsHidden = localFileSystemObject.IsHidden;
            Size = localFileSystemObject.Size;
            PhotoLibraryPath = photoLibraryPath;
        }

        public string EditedFilePath { get; set; }
        public string PhotoLibraryPath { get; set; }
    }
}
