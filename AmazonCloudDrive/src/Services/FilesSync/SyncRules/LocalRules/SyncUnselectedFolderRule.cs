using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    /// <summary>
    /// Matches a folder the user makes on disk at the very place of a folder left out of the sync
    /// folder: the user wants it there, so the folder is taken back into sync.
    /// </summary>
    public class SyncUnselectedFolderRule : LocalRule
    {
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly IFileSystem _fileSystem;

        public SyncUnselectedFolderRule([NotNull] LateBound<SelectFolderOperation> op, IFilesSyncDatabase filesSyncDatabase, IFileSystem fileSystem) : base(op)
        {
            _ = op ?? throw new ArgumentNullException(nameof(op));
            _filesSyncDatabase = filesSyncDatabase ?? throw new ArgumentNullException(nameof(filesSyncDatabase));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (fileSyncRecord?.LocalPath == null || fileSyncRecord.TargetType != TargetType.Folder)
            {
                return TaskConstants.False;
            }

            // Only a folder newly made on disk: a folder left behind when its place was unselected
            // was synced or ignored before and stays left out.
            if (!syncEvent.EventSource.HasFlag(EventSource.FileSystem) || syncEvent.ChangeType != ChangeType.Create)
            {
                return TaskConstants.False;
            }

            if (fileSyncRecord.Status == SyncStatus.Ignored || fileSyncRecord.LastSynced.HasValue)
            {
                return TaskConstants.False;
            }

            if (!_fileSystem.Exists(fileSyncRecord.LocalPath))
            {
                return TaskConstants.False;
            }

            // Protected folders are never taken back; SetErroredWhenPathConflictsWithProtectedFolderRule
            // reports them.
            var excludedFolder = _filesSyncDatabase.GetExcludedFolderByPath(fileSyncRecord.LocalPath);

            return Task.FromResult(excludedFolder != null && excludedFolder.Reason != ExcludedFolderReason.ProtectedFolder);
        }
    }
}
