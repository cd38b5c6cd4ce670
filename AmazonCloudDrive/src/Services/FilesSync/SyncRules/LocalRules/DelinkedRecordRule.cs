/*
 * Decides whether a sync record has lost its cloud node and should be dropped through the
 * DeleteRecordOperation given to the base, but only when the database reports it as the latest
 * record.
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
    public class DelinkedRecordRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;
        private readonly IFilesSyncDatabase _fileDatabase;

        public DelinkedRecordRule(LateBound<DeleteRecordOperation> op, IFileSystem fileSystem, IFilesSyncDatabase fileDatabase) : base(op)
        {
            _fileSystem = fileSystem;
            _fileDatabase = fileDatabase;
        }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [NotNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // A node still in PENDING status is treated as if no cloud node existed.
            bool isNodeMissing = cloudNode == null || cloudNode.Status == "PENDING";
            bool isLocalMissing = fileSyncRecord.LocalPath == null || (!_fileSystem.Exists(fileSyncRecord.LocalPath));
            // True for a delete event on a record that never got a NodeId, which can qualify the
            // record even while its local file still exists.
            bool isNotDelinked = fileSyncRecord.NodeId == null && syncEvent.ChangeType == ChangeType.Delete;
            if (isNodeMissing && (isLocalMissing || isNotDelinked))
            {
                // The database lookup runs only after the cheaper node and path tests pass; a
                // record that is not the latest yields false.
                bool isLastFileRecord = _fileDatabase.IsLatestFileRecord(fileSyncRecord);
                return Task.FromResult(isLastFileRecord);
            }
            return Task.FromResult(false);
        }
    }
}
