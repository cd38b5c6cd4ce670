using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    /// <summary>
    /// A file renamed locally and trashed in the cloud before the rename was synced: the trashed
    /// node is not renamed; the link is cleared and the file is uploaded again.
    /// </summary>
    public class UploadTrashedInCloudAndRenameCloudFileConflictRule : RuleConflictRule
    {
        public UploadTrashedInCloudAndRenameCloudFileConflictRule() : base(null)
        {
        }

        protected override Task<IRule> Choose([CanBeNull] ILocalRule localRule, [CanBeNull] ICloudRule cloudRule, [CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
        {
            // The cloud rule clears the link to the trashed node, so the next pass uploads the file.
            return Task.FromResult<IRule>(localRule is RenameCloudFileRule && cloudRule is TrashedInCloudUnsyncedFileRule ? cloudRule : null);
        }
    }
}
