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
    /// A file changed locally and trashed in the cloud before the change was synced: the change is
    /// not sent to the trashed node; the link is cleared and the file is uploaded again.
    /// </summary>
    public class UploadTrashedInCloudAndUpdateCloudFileConflictRule : RuleConflictRule
    {
        public UploadTrashedInCloudAndUpdateCloudFileConflictRule() : base(null)
        {
        }

        protected override Task<IRule> Choose([CanBeNull] ILocalRule localRule, [CanBeNull] ICloudRule cloudRule, [CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
        {
            // The cloud rule clears the link to the trashed node, so the next pass uploads the file.
            return Task.FromResult<IRule>(localRule is UpdateCloudFileRule && cloudRule is TrashedInCloudUnsyncedFileRule ? cloudRule : null);
        }
    }
}
