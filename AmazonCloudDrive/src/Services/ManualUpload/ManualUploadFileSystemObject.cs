/*
 * Wraps a stored upload record as a file-system object, so upload code can handle it like other
 * entries and work out where it lands in the cloud. The constructor takes path, type, dates and
 * size from the record once, while the root path and destination node id are read from the record
 * on each access. Status, error code and status-change time are settable state kept only on this
 * object. Both cloud-path methods apply the same root checks, then choose between the
 * photo-library and the plain relative-path builders.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.FileSystem.Model;
using JetBrains.Annotations;

#nullable enable
namespace Amazon.CloudDrive.Services.ManualUpload
{
    public class ManualUploadFileSystemObject : FileSystemObject
    {
        [SuppressMessage("ReSharper", "PublicConstructorInNonPublicType")]
        public ManualUploadFileSystemObject(UploadRecord record)
        {
            if (record is null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            _record = record;
            Path = record.Path;
            // Only a record of type File maps to File; any other record target type becomes
            // Folder.
            TargetType = record.TargetType == Services.TargetType.File ? TargetType.File : TargetType.Folder;
            CreatedDate = record.CreatedDate;
            ModifiedDate = record.ModifiedDate;
            Size = record.Size;
        }

        private readonly UploadRecord _record;

        /// <summary>
        /// Exposes the wrapped record itself, so changes made through it are seen by the live-read
        /// properties below.
        /// </summary>
        public UploadRecord DatabaseRecord => _record;
        public string? UploadRootPath => _record.UploadRootPath;
        public DateTimeOffset StatusChanged { get; set; }
        public TransferStatus Status { get; set; }
        public TransferError ErrorCode { get; set; }
        public string? DestinationNodeId => _record.DestinationNodeId;

        [CanBeNull]
        public override string? GetCloudPath()
        {
            // With no upload root, the cloud path is just the object's name.
            if (string.IsNullOrWhiteSpace(UploadRootPath))
            {
                return Name;
            }

            // A folder whose path equals the upload root yields null, so callers only look up the
            // parent node.
            if (TargetType == TargetType.Folder && Helpers.PathEx.IsSamePath(UploadRootPath!, Path))
            {
                //Root path, only query parent node
                return null;
            }

            // Photo imports with a non-blank library path use the photo-library builder; every
            // other case builds a path relative to the upload root.
            var cloudPath = _record.UploadType == UploadType.PhotosImport && !string.IsNullOrWhiteSpace(_record.PhotoLibraryPath)
                ? App.PathUtility.MakeRelativePathForPhotoLibrary(UploadRootPath!, _record.PhotoLibraryPath!, Path)
                : App.PathUtility.MakeRelativePath(UploadRootPath!, Path, true); //CloudPath

            return cloudPath;
        }

        [CanBeNull]
        public override string? GetCloudParentPath()
        {
            // Unlike GetCloudPath, which falls back to the name, a missing root gives no parent
            // path at all.
            if (string.IsNullOrWhiteSpace(UploadRootPath))
            {
                return null;
            }

            if (TargetType == TargetType.Folder && Helpers.PathEx.IsSamePath(UploadRootPath!, Path))
            {
                return null;
            }

            // A file whose path is the root itself also has no cloud parent, so with the folder
            // check above any target equal to the root returns null.
            if (TargetType == TargetType.File && Helpers.PathEx.IsSamePath(UploadRootPath!, Path))
            {
                return null;
            }

            // Same branching as the cloud path, applied to the parent path: the upload root's own
            // folder is part of it, as it is of the cloud path.
            var cloudPath = _record.UploadType == UploadType.PhotosImport && !string.IsNullOrWhiteSpace(_record.PhotoLibraryPath)
                ? App.PathUtility.MakeRelativePathForPhotoLibrary(UploadRootPath!, _record.PhotoLibraryPath!, ParentPath)
                : App.PathUtility.MakeRelativePath(UploadRootPath!, ParentPath, true);

            return cloudPath;
        }
    }
}
