using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    /// <summary>
    /// A file changed locally since the last sync (moved, renamed or updated) and trashed in the
    /// cloud: the local change shows the customer still wants the file, so it is not deleted
    /// locally; as for an unsynced file trashed in the cloud, the link to the trashed node is
    /// cleared and the next pass uploads the file again.
    /// </summary>
    public abstract class KeepLocalFileConflictRuleBase : RuleConflictRule
    {
        private readonly TrashedInCloudUnsyncedFileRule _keepLocalFileRule;

        protected KeepLocalFileConflictRuleBase(TrashedInCloudUnsyncedFileRule keepLocalFileRule) : base(null)
        {
            _keepLocalFileRule = keepLocalFileRule ?? throw new ArgumentNullException(nameof(keepLocalFileRule));
        }

        protected abstract bool IsMatch([CanBeNull] ILocalRule localRule);

        protected override Task<IRule> Choose([CanBeNull] ILocalRule localRule, [CanBeNull] ICloudRule cloudRule, [CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
        {
            return Task.FromResult<IRule>(IsMatch(localRule) && cloudRule is DeleteLocalSyncedFileRule ? _keepLocalFileRule : null);
        }
    }
}
