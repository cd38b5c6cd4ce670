using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    /// <summary>
    /// A folder deleted locally and renamed in the cloud: the local delete wins and the cloud folder
    /// goes to the trash, where it can be restored; renaming a folder that is gone locally cannot
    /// be done.
    /// </summary>
    public class DeleteLocalFolderAndRenameCloudFolderConflictRule : RuleConflictRule
    {
        public DeleteLocalFolderAndRenameCloudFolderConflictRule() : base(null)
        {
        }

        protected override Task<IRule> Choose([CanBeNull] ILocalRule localRule, [CanBeNull] ICloudRule cloudRule, [CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
        {
            var isFolder = fileSyncRecord?.TargetType == TargetType.Folder;
            return Task.FromResult<IRule>(isFolder && localRule is TrashCloudNodeRule && cloudRule is RenameLocalFolderRule ? localRule : null);
        }
    }
}
