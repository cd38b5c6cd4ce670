using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    /// <summary>
    /// Comes after UpdateCloudFileRule: a synced item whose size or modified date on disk moved
    /// away from the record, with no content to send up, only gets its stored details refreshed.
    /// </summary>
    public class UpdateFileSystemInfoRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;

        public UpdateFileSystemInfoRule([NotNull] LateBound<UpdateFileSystemInfoOperation> op, IFileSystem fileSystem) : base(op)
        {
            _ = op ?? throw new ArgumentNullException(nameof(op));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (fileSyncRecord?.LocalPath == null || !fileSyncRecord.LastSynced.HasValue || cloudNode == null)
            {
                return TaskConstants.False;
            }

            // The operation does its work in Persist, which only the watcher's events call.
            if (!syncEvent.EventSource.HasFlag(EventSource.FileSystem))
            {
                return TaskConstants.False;
            }

            var localFile = _fileSystem.GetPath(fileSyncRecord.LocalPath);
            if (localFile == null || !localFile.Exists)
            {
                return TaskConstants.False;
            }

            var sizeChanged = fileSyncRecord.TargetType == TargetType.File && localFile.Size != fileSyncRecord.Size;

            return Task.FromResult(sizeChanged || !localFile.ModifiedDate.EqualToSeconds(fileSyncRecord.ModifiedDate));
        }
    }
}
