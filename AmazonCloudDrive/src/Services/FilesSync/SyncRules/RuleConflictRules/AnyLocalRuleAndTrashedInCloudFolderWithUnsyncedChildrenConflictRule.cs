using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    /// <summary>
    /// A folder trashed in the cloud that still holds local children never synced is recreated in
    /// the cloud before any local change of the folder is sent, so the children are not lost.
    /// </summary>
    public class AnyLocalRuleAndTrashedInCloudFolderWithUnsyncedChildrenConflictRule : RuleConflictRule
    {
        public AnyLocalRuleAndTrashedInCloudFolderWithUnsyncedChildrenConflictRule() : base(null)
        {
        }

        protected override Task<IRule> Choose([CanBeNull] ILocalRule localRule, [CanBeNull] ICloudRule cloudRule, [CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
        {
            // Moving or renaming the trashed folder would fail; recreating it keeps the children.
            return Task.FromResult<IRule>(localRule != null && cloudRule is TrashedInCloudFolderWithUnsyncedChildrenRule ? cloudRule : null);
        }
    }
}
