using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule
{
    /// <summary>
    /// A file deleted locally that changed in the cloud since the last sync: the delete was of a
    /// copy the cloud has since changed, so the node is not trashed; neither can the change be
    /// applied to a local file that is gone, so the cloud file is downloaded again.
    /// </summary>
    public abstract class DeleteLocalFileAndChangedCloudFileConflictRuleBase : RuleConflictRule
    {
        private readonly DownloadFileRule _downloadFileRule;

        protected DeleteLocalFileAndChangedCloudFileConflictRuleBase(DownloadFileRule downloadFileRule) : base(null)
        {
            _downloadFileRule = downloadFileRule ?? throw new ArgumentNullException(nameof(downloadFileRule));
        }

        /// <summary>
        /// The cloud rule that applies this change, or the change seen on the nodes themselves,
        /// since the cloud rules may leave a file that is gone locally to the local rules.
        /// </summary>
        protected abstract bool IsMatch([CanBeNull] ICloudRule cloudRule, [NotNull] Node cloudNode, [NotNull] Node lastSyncNode);

        protected override Task<IRule> Choose([CanBeNull] ILocalRule localRule, [CanBeNull] ICloudRule cloudRule, [CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
        {
            var isFile = fileSyncRecord?.TargetType == TargetType.File;
            var isAvailable = cloudNode?.Status == "AVAILABLE" && lastSyncNode != null;
            return Task.FromResult<IRule>(isFile && isAvailable && localRule is TrashCloudNodeRule && IsMatch(cloudRule, cloudNode, lastSyncNode) ? _downloadFileRule : null);
        }
    }
}
