using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    /// <summary>
    /// A file deleted on both sides: only its record is removed.
    /// </summary>
    public class DeleteLocalFileAndTrashCloudNodeConflictRule : BothDeletedConflictRuleBase
    {
        public DeleteLocalFileAndTrashCloudNodeConflictRule(LateBound<DeleteRecordOperation> op, INodeService nodeService) : base(op, nodeService, TargetType.File)
        {
        }
    }
}
