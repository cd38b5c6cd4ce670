using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    /// <summary>
    /// An item moved or renamed on both sides since the last sync. When both put it at the same
    /// place the record is marked synced; otherwise the cloud's place wins, as it is the one every
    /// other device sees, and the local item follows it.
    /// </summary>
    public abstract class BothSidesMovedConflictRuleBase : RuleConflictRule
    {
        private readonly ISyncPathMapper _syncPathMapper;

        protected BothSidesMovedConflictRuleBase(LateBound<SetStatusToSyncedOperation> op, ISyncPathMapper syncPathMapper) : base(op)
        {
            if (op == null) throw new ArgumentNullException(nameof(op));
            _syncPathMapper = syncPathMapper ?? throw new ArgumentNullException(nameof(syncPathMapper));
        }

        protected abstract bool IsMatch([CanBeNull] ILocalRule localRule, [CanBeNull] ICloudRule cloudRule);

        protected override async Task<IRule> Choose([CanBeNull] ILocalRule localRule, [CanBeNull] ICloudRule cloudRule, [CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
        {
            if (!IsMatch(localRule, cloudRule))
            {
                return null;
            }

            if (cloudNode != null && fileSyncRecord?.LocalPath != null)
            {
                var cloudLocalPath = await _syncPathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);
                if (cloudLocalPath != null && cloudLocalPath.IsSamePath(fileSyncRecord.LocalPath))
                {
                    return this;
                }
            }

            return cloudRule;
        }
    }
}
