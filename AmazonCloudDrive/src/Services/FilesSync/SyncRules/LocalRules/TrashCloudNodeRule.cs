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
    /// Matches a synced item deleted from the disk that is linked to a cloud node: the delete
    /// goes up, and the node is moved to the cloud trash.
    /// </summary>
    public class TrashCloudNodeRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly ISelectiveSyncService _selectiveSyncService;

        public TrashCloudNodeRule([NotNull] LateBound<TrashCloudNodeOperation> op, IFileSystem fileSystem, IFilesSyncDatabase filesSyncDatabase, ISelectiveSyncService selectiveSyncService) : base(op)
        {
            _ = op ?? throw new ArgumentNullException(nameof(op));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _filesSyncDatabase = filesSyncDatabase ?? throw new ArgumentNullException(nameof(filesSyncDatabase));
            _selectiveSyncService = selectiveSyncService ?? throw new ArgumentNullException(nameof(selectiveSyncService));
        }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (fileSyncRecord?.LocalPath == null)
            {
                return TaskConstants.False;
            }

            // Never synced means never on disk through sync: its absence is no delete (see
            // LocalNoChangeRule).
            if (!fileSyncRecord.LastSynced.HasValue)
            {
                return TaskConstants.False;
            }

            // A record with no node is left to DelinkedRecordRule. A node already gone in the cloud
            // still matches: the conflict rules then only drop the record.
            if (cloudNode == null)
            {
                return TaskConstants.False;
            }

            if (_fileSystem.Exists(fileSyncRecord.LocalPath))
            {
                return TaskConstants.False;
            }

            // The node's record at another place that is on disk means the item was moved, not
            // deleted.
            var current = _filesSyncDatabase.GetFileByNodeId(cloudNode.NodeId);
            var movedElsewhere = current?.LocalPath != null && current.LocalPath != fileSyncRecord.LocalPath && _fileSystem.Exists(current.LocalPath);

            // An item left out of the sync folder (by its local path or by its cloud folder) only goes
            // from the disk, whatever event brings its record here: the cloud keeps it.
            return movedElsewhere || !_selectiveSyncService.IsRecordSelected(fileSyncRecord) ? TaskConstants.False : _selectiveSyncService.IsNodeSelected(cloudNode);
        }
    }
}
