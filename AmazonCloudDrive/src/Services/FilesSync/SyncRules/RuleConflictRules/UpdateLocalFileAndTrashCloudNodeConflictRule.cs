using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    /// <summary>
    /// A file changed locally and trashed in the cloud: the file is kept and uploaded again.
    /// </summary>
    public class UpdateLocalFileAndTrashCloudNodeConflictRule : KeepLocalFileConflictRuleBase
    {
        public UpdateLocalFileAndTrashCloudNodeConflictRule(TrashedInCloudUnsyncedFileRule keepLocalFileRule) : base(keepLocalFileRule)
        {
        }

        protected override bool IsMatch([CanBeNull] ILocalRule localRule) => localRule is UpdateCloudFileRule;
    }
}
