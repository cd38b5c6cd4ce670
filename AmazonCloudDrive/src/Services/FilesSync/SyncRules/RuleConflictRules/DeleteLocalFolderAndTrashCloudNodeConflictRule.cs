using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    /// <summary>
    /// A folder deleted on both sides: only its record is removed.
    /// </summary>
    public class DeleteLocalFolderAndTrashCloudNodeConflictRule : BothDeletedConflictRuleBase
    {
        public DeleteLocalFolderAndTrashCloudNodeConflictRule(LateBound<DeleteRecordOperation> op, INodeService nodeService) : base(op, nodeService, TargetType.Folder)
        {
        }
    }
}
