using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    /// <summary>
    /// A node the service purged on its own takes the record's link with it before any local change
    /// is sent: the local rule would act on a node that no longer exists.
    /// </summary>
    public class AutoPurgedNodeConflictRule : RuleConflictRule
    {
        public AutoPurgedNodeConflictRule() : base(null)
        {
        }

        protected override Task<IRule> Choose([CanBeNull] ILocalRule localRule, [CanBeNull] ICloudRule cloudRule, [CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
        {
            // Once delinked, the local item is seen as new on the next pass.
            return Task.FromResult<IRule>(localRule != null && cloudRule is DelinkRecordWhenNodeIsAutoPurgedRule ? cloudRule : null);
        }
    }
}
