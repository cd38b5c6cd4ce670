using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    /// <summary>
    /// An item deleted locally whose node is also gone in the cloud: there is nothing left to
    /// trash or to delete, so only the record (and its children's) is removed.
    /// </summary>
    public abstract class BothDeletedConflictRuleBase : RuleConflictRule
    {
        private readonly INodeService _nodeService;
        private readonly TargetType _targetType;

        protected BothDeletedConflictRuleBase(LateBound<DeleteRecordOperation> op, INodeService nodeService, TargetType targetType) : base(op)
        {
            if (op == null) throw new ArgumentNullException(nameof(op));
            _nodeService = nodeService ?? throw new ArgumentNullException(nameof(nodeService));
            _targetType = targetType;
        }

        protected override async Task<IRule> Choose([CanBeNull] ILocalRule localRule, [CanBeNull] ICloudRule cloudRule, [CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
        {
            if (!(localRule is TrashCloudNodeRule) || cloudRule == null || fileSyncRecord?.TargetType != _targetType)
            {
                return null;
            }

            // A delete event from the cloud carries no node at all.
            var nodeIsDeleted = cloudNode == null || await _nodeService.IsNodeDeleted(cloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);

            return nodeIsDeleted ? this : null;
        }
    }
}
