using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule
{
    /// <summary>
    /// A file deleted locally and renamed in the cloud: the cloud file is downloaded again.
    /// </summary>
    public class DeleteLocalFileAndRenamedCloudFileConflictRule : DeleteLocalFileAndChangedCloudFileConflictRuleBase
    {
        public DeleteLocalFileAndRenamedCloudFileConflictRule(DownloadFileRule downloadFileRule) : base(downloadFileRule)
        {
        }

        protected override bool IsMatch([CanBeNull] ICloudRule cloudRule, [NotNull] Node cloudNode, [NotNull] Node lastSyncNode)
        {
            return cloudRule is RenameLocalFileRule || cloudNode.Name != lastSyncNode.Name;
        }
    }
}
