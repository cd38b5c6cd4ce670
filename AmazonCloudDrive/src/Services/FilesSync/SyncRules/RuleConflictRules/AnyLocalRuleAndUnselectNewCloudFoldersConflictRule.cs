using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    /// <summary>
    /// A new cloud folder the customer's settings leave unselected is unselected whatever the local
    /// side found at its path: the choice the customer made wins over a local change.
    /// </summary>
    public class AnyLocalRuleAndUnselectNewCloudFoldersConflictRule : RuleConflictRule
    {
        public AnyLocalRuleAndUnselectNewCloudFoldersConflictRule() : base(null)
        {
        }

        protected override Task<IRule> Choose([CanBeNull] ILocalRule localRule, [CanBeNull] ICloudRule cloudRule, [CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
        {
            // The local rules would sync a folder the customer chose not to sync.
            return Task.FromResult<IRule>(localRule != null && cloudRule is UnselectNewCloudFoldersRule ? cloudRule : null);
        }
    }
}
