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
  /// Matches a cloud node with no path up to the root: it has no place in the sync folder, so
  /// nothing is done with it.
  /// </summary>
  public class DoNothingWithOrphanNodeRule : CloudRule
  {
    private readonly INodeService _nodeService;

    public DoNothingWithOrphanNodeRule(LateBound<DoNothingOperation> op, INodeService nodeService) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      _nodeService = nodeService ?? throw new ArgumentNullException(nameof(nodeService));
    }

    public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (cloudNode == null || cloudNode.IsRoot)
      {
        return false;
      }

      return await _nodeService.IsOrphanNode(cloudNode).ConfigureAwait(false);
    }
  }
}
