/*
 * Treats a locally deleted file as changed in the cloud when the cloud update rule matched or the
 * node's MD5 differs from the last synced one, so the base class downloads the file again instead
 * of trashing it.
 */
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule
{
    /// <summary>
    /// A file deleted locally and updated in the cloud: the cloud file is downloaded again.
    /// </summary>
    public class DeleteLocalFileAndUpdateCloudFileConflictRule : DeleteLocalFileAndChangedCloudFileConflictRuleBase
    {
        public DeleteLocalFileAndUpdateCloudFileConflictRule(DownloadFileRule downloadFileRule) : base(downloadFileRule)
        {
        }

        protected override bool IsMatch([CanBeNull] ICloudRule cloudRule, [NotNull] Node cloudNode, [NotNull] Node lastSyncNode)
        {
            // An unknown cloud MD5 never counts as a change here, while a known one set against a
            // missing last-sync MD5 does.
            return cloudRule is UpdateLocalFileRule || (cloudNode.ContentProperties?.MD5 != null && cloudNode.ContentProperties.MD5 != lastSyncNode.ContentProperties?.MD5);
        }
    }
}
