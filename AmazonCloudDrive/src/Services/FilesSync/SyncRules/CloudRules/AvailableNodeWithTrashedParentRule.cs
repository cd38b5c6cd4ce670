using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// Matches an available node under a trashed folder: the trashed folder's own operation takes the
  /// whole subtree, so nothing is done for the node itself.
  /// </summary>
  public class AvailableNodeWithTrashedParentRule : CloudRule
  {
    private readonly INodeService _nodeService;

    public AvailableNodeWithTrashedParentRule(LateBound<DoNothingOperation> op, INodeService nodeService) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      _nodeService = nodeService ?? throw new ArgumentNullException(nameof(nodeService));
    }

    public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (cloudNode?.Status != NodeStatus.Available)
      {
        return false;
      }

      return await _nodeService.IsAvailableNodeInTrash(cloudNode).ConfigureAwait(false);
    }
  }
}
