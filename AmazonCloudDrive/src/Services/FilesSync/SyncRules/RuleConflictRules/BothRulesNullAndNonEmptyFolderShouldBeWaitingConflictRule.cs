using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    /// <summary>
    /// Neither side has anything to do with a folder, but it holds children not yet synced: the
    /// folder waits for them instead of being marked synced. A folder already waiting is left as it is.
    /// </summary>
    public class BothRulesNullAndNonEmptyFolderShouldBeWaitingConflictRule : RuleConflictRule
    {
        private readonly IFilesSyncDatabase _filesSyncDatabase;

        public BothRulesNullAndNonEmptyFolderShouldBeWaitingConflictRule(LateBound<SetStatusToWaitingOperation> op, IFilesSyncDatabase filesSyncDatabase) : base(op)
        {
            if (op == null) throw new ArgumentNullException(nameof(op));
            _filesSyncDatabase = filesSyncDatabase ?? throw new ArgumentNullException(nameof(filesSyncDatabase));
        }

        protected override Task<IRule> Choose([CanBeNull] ILocalRule localRule, [CanBeNull] ICloudRule cloudRule, [CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
        {
            if (fileSyncRecord?.LocalPath == null || fileSyncRecord.TargetType != TargetType.Folder || fileSyncRecord.Status == SyncStatus.Waiting)
            {
                return Task.FromResult<IRule>(null);
            }

            if (!HasNoOperation(localRule, cloudNode, lastSyncNode, fileSyncRecord) || !HasNoOperation(cloudRule, cloudNode, lastSyncNode, fileSyncRecord))
            {
                return Task.FromResult<IRule>(null);
            }

            return Task.FromResult<IRule>(_filesSyncDatabase.HasUnsyncedChildren(fileSyncRecord.LocalPath) ? this : null);
        }
    }
}
