/*
 * Describes an entry on the local disk and builds one from a FileSystemInfo. The extension method
 * fills type, normalized path, size, attributes and dates, and marks the entry as existing;
 * CreateInfo goes the other way, turning the stored path back into a FileInfo or DirectoryInfo.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using JetBrains.Annotations;
using Foundation;

namespace Amazon.CloudDrive.Services.FileSystem.Model
{
    [ExcludeFromCodeCoverage]
    public class LocalFileSystemObject : FileSystemObject
    {
        public LocalFileSystemObject()
        {
        }
        
        /// <summary>
        /// True only while UnknownReason is None, which the FileSystemInfo factory always sets.
        /// </summary>
        public bool Exists => UnknownReason == TargetTypeUnknownReason.None;

        public bool IsHidden { get; set; }

        public bool IsTemporary { get; set; }

        public bool IsPackageFolder { get; set; }

        public TargetTypeUnknownReason UnknownReason { get; set; }
        
        public FileAttributes Attributes { get; set; } = FileAttributes.Normal;

        /// <summary>
        /// Both cloud paths are the local path made relative to the user directory.
        /// </summary>
        public override string GetCloudPath() => App.PathUtility.MakeRelativePath(Constants.UserDirectoryPath, Path, true);

        public override string GetCloudParentPath() => App.PathUtility.MakeRelativePath(Constants.UserDirectoryPath, ParentPath, true);

        public FileSystemInfo CreateInfo()
        {
            // A path that is not a file but is a directory gives a DirectoryInfo; everything else,
            // including a path where nothing exists, gives a FileInfo.
            return File.Exists(Path) switch
            {
                false when Directory.Exists(Path) =>
                    new DirectoryInfo(Path),
                _ => new FileInfo(Path)
            };
        }
    }

    [ExcludeFromCodeCoverage]
    public static class LocalFileSystemObjectExtensions
    {
        public static LocalFileSystemObject CreateFileSystemObject(this FileSystemInfo fsi)
        {
            if (fsi == null) throw new ArgumentNullException(nameof(fsi));

            // The type is taken from the runtime type of fsi, so any other FileSystemInfo subclass
            // becomes Unknown; only files carry a size.
            var fso = new LocalFileSystemObject
            {
                TargetType = fsi switch
                {
                    FileInfo _ => TargetType.File,
                    DirectoryInfo _ => TargetType.Folder,
                    _ => TargetType.Unknown
                },
                Path = fsi.FullName.NormalizePathWithoutTrailingSlash(),
                Size = (fsi as FileInfo)?.Length ?? 0, // Folders are normalized to 0 file size
                IsHidden = fsi.Attributes.HasFlag(FileAttributes.Hidden),
                IsTemporary = fsi.Attributes.HasFlag(FileAttributes.Temporary),
                UnknownReason = TargetTypeUnknownReason.None,
                Attributes = fsi.Attributes
            };

            // try-catch Dates because near huge values like ulong.MaxValue, DateTimeOffset will throw.
            try
            {
                // When reading a date throws, the current time is used in its place.
                fso.ModifiedDate = fsi.LastWriteTime;
            }
            catch (Exception)
            {
                fso.ModifiedDate = DateTimeOffset.Now;
            }

            try
            {
                fso.CreatedDate = fsi.CreationTime;
            }
            catch (Exception)
            {
                fso.CreatedDate = DateTimeOffset.Now;
            }

            return fso;
        }
    }
}
