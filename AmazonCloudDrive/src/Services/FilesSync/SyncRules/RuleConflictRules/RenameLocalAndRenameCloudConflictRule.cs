/*
 * Narrows the both-sides-moved conflict to rename rules; when the cloud node maps to the record's
 * own local path, both names already agree and the record is marked synced, otherwise the cloud
 * rule is returned.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    /// <summary>
    /// A file or folder renamed both locally and in the cloud.
    /// </summary>
    public class RenameLocalAndRenameCloudConflictRule : BothSidesMovedConflictRuleBase
    {
        public RenameLocalAndRenameCloudConflictRule(LateBound<SetStatusToSyncedOperation> op, ISyncPathMapper syncPathMapper) : base(op, syncPathMapper)
        {
        }

        protected override bool IsMatch([CanBeNull] ILocalRule localRule, [CanBeNull] ICloudRule cloudRule)
        {
            // Both a local and a cloud rule must be renames; a file rule on one side may meet a
            // folder rule on the other.
            return (localRule is RenameCloudFileRule || localRule is RenameCloudFolderRule) && (cloudRule is RenameLocalFileRule || cloudRule is RenameLocalFolderRule);
        }
    }
}
