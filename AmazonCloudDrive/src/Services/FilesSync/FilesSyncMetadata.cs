using System;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// Keeps the sync identity of a local item in an extended attribute of the item itself, so a
    /// renamed or moved file can be matched to its record. The attribute also holds the system id of
    /// the file it was written on: a copy carries the attribute along but has another id, so
    /// ValidateFileId tells the copy from the file.
    /// </summary>
    public class FilesSyncMetadata : IFilesSyncMetadata
    {
        public const string MetadataAttributeName = "com.amazon.clouddrive.sync";

        private readonly IExtendedFileAttributes _extendedFileAttributes;
        private readonly ISystemFileIdentifier _systemFileIdentifier;
        private readonly ILogger _logger;

        public FilesSyncMetadata(IExtendedFileAttributes extendedFileAttributes, ISystemFileIdentifier systemFileIdentifier, ILogger logger)
        {
            _extendedFileAttributes = extendedFileAttributes ?? throw new ArgumentNullException(nameof(extendedFileAttributes));
            _systemFileIdentifier = systemFileIdentifier ?? throw new ArgumentNullException(nameof(systemFileIdentifier));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public bool Set(FilesSyncRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            return Set(record.LocalPath, record.NodeId, record.Uuid, record.TargetType);
        }

        public bool Set(string localPath, [CanBeNull] string nodeId, [CanBeNull] string uuid, TargetType targetType)
        {
            if (localPath == null) throw new ArgumentNullException(nameof(localPath));

            // A record whose item is not on disk yet (a cloud file still to come down) has nothing
            // to mark: the mark is written when it is saved again after the download.
            if (!System.IO.File.Exists(localPath) && !System.IO.Directory.Exists(localPath))
            {
                return true;
            }

            var metadata = new FilesSyncRecordMetadata
            {
                NodeId = nodeId,
                Uuid = uuid,
                TargetType = targetType,
                FileId = GetFileId(targetType, localPath)
            };

            return _extendedFileAttributes.SetAttribute(localPath, MetadataAttributeName, JsonConvert.SerializeObject(metadata));
        }

        [CanBeNull]
        public FilesSyncRecordMetadata Get(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            var value = _extendedFileAttributes.GetAttribute(path, MetadataAttributeName);
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject<FilesSyncRecordMetadata>(value);
            }
            catch (JsonException e)
            {
                // Unreadable metadata counts as none; it is written again on the next Set.
                _logger.Warning(e, "unreadable sync metadata on {path}", path);
                return null;
            }
        }

        public bool ValidateFileId([CanBeNull] FilesSyncRecordMetadata metadata, string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            return metadata?.FileId != null && metadata.FileId == GetFileId(metadata.TargetType, path);
        }

        public bool Clear(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            return _extendedFileAttributes.RemoveAttribute(path, MetadataAttributeName);
        }

        private string GetFileId(TargetType targetType, string path)
        {
            return _systemFileIdentifier.GetFileIdFromPath(targetType, path).ToString();
        }
    }
}
