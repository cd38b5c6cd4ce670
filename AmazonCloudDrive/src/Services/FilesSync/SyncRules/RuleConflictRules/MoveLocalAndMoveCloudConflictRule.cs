/*
 * Narrows the both-sides-moved conflict to move rules; the base class then marks the record synced
 * when the cloud node's mapped local path equals the record's path, and otherwise returns the
 * cloud rule.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    /// <summary>
    /// A file or folder moved both locally and in the cloud.
    /// </summary>
    public class MoveLocalAndMoveCloudConflictRule : BothSidesMovedConflictRuleBase
    {
        public MoveLocalAndMoveCloudConflictRule(LateBound<SetStatusToSyncedOperation> op, ISyncPathMapper syncPathMapper) : base(op, syncPathMapper)
        {
        }

        protected override bool IsMatch([CanBeNull] ILocalRule localRule, [CanBeNull] ICloudRule cloudRule)
        {
            // Both a local and a cloud rule must be moves; a file rule on one side may meet a
            // folder rule on the other.
            return (localRule is MoveCloudFileRule || localRule is MoveCloudFolderRule) && (cloudRule is MoveLocalFileRule || cloudRule is MoveLocalFolderRule);
        }
    }
}
