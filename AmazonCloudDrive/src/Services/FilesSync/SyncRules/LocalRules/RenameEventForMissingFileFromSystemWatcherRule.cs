/*
 * Matches a rename reported by the file system watcher when the record's stored local path no
 * longer exists on disk, linking that case to the MissingFileScanOperation given to the base.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    public class RenameEventForMissingFileFromSystemWatcherRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;

        public RenameEventForMissingFileFromSystemWatcherRule([NotNull] LateBound<MissingFileScanOperation> op, IFileSystem fileSystem) : base(op)
        {
            _fileSystem = fileSystem;
        }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // Without a record or a stored path there is nothing to probe, so the rule declines.
            if (fileSyncRecord == null || fileSyncRecord.LocalPath == null)
            {
                return Task.FromResult(false);
            }

            // HasFlag lets an event carrying several sources match as long as FileSystemWatcher is
            // among them; the disk check runs last, only after both cheaper tests pass.
            return Task.FromResult(syncEvent.EventSource.HasFlag(EventSource.FileSystemWatcher) &&
                   syncEvent.ChangeType == ChangeType.Rename &&
                   !_fileSystem.Exists(fileSyncRecord.LocalPath));
        }
    }
}
