using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    /// <summary>
    /// Neither side has anything to do, the local item exists and is linked to an available node,
    /// yet the record is not marked synced (e.g. after a restart mid-transfer): it is marked synced.
    /// Errored and ignored records keep their status. A folder with children not yet synced is
    /// marked synced too: its children are only taken up once it is (GetAll onlyChildrenOfSynced).
    /// </summary>
    public class BothRulesNullAndShouldBeSyncedConflictRule : RuleConflictRule
    {
        private readonly IFileSystem _fileSystem;

        public BothRulesNullAndShouldBeSyncedConflictRule(LateBound<SetStatusToSyncedOperation> op, IFileSystem fileSystem) : base(op)
        {
            if (op == null) throw new ArgumentNullException(nameof(op));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        protected override Task<IRule> Choose([CanBeNull] ILocalRule localRule, [CanBeNull] ICloudRule cloudRule, [CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
        {
            if (fileSyncRecord?.LocalPath == null || cloudNode == null || cloudNode.Status != "AVAILABLE" || fileSyncRecord.NodeId != cloudNode.NodeId)
            {
                return Task.FromResult<IRule>(null);
            }

            if (fileSyncRecord.Status == SyncStatus.Synced || fileSyncRecord.Status == SyncStatus.Errored || fileSyncRecord.Status == SyncStatus.Ignored)
            {
                return Task.FromResult<IRule>(null);
            }

            if (!HasNoOperation(localRule, cloudNode, lastSyncNode, fileSyncRecord) || !HasNoOperation(cloudRule, cloudNode, lastSyncNode, fileSyncRecord))
            {
                return Task.FromResult<IRule>(null);
            }

            return Task.FromResult<IRule>(_fileSystem.Exists(fileSyncRecord.LocalPath) ? this : null);
        }
    }
}
