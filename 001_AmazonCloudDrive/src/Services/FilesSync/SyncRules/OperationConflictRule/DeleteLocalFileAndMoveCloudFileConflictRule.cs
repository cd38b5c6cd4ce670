using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule
{
    /// <summary>
    /// A file deleted locally and moved in the cloud: the cloud file is downloaded again.
    /// </summary>
    public class DeleteLocalFileAndMoveCloudFileConflictRule : DeleteLocalFileAndChangedCloudFileConflictRuleBase
    {
        public DeleteLocalFileAndMoveCloudFileConflictRule(DownloadFileRule downloadFileRule) : base(downloadFileRule)
        {
        }

        protected override bool IsMatch([CanBeNull] ICloudRule cloudRule) => cloudRule is MoveLocalFileRule;
    }
}
