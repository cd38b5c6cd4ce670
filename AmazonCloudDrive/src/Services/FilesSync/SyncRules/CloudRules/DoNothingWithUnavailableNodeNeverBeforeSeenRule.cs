using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// Matches a trashed or purged node this side never knew (no record, never synced): there is
  /// nothing local to remove.
  /// </summary>
  public class DoNothingWithUnavailableNodeNeverBeforeSeenRule : CloudRule
  {
    public DoNothingWithUnavailableNodeNeverBeforeSeenRule(LateBound<DoNothingOperation> op) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
    }

    public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      var unavailable = cloudNode != null && (cloudNode.Status == NodeStatus.Trash || cloudNode.Status == NodeStatus.Purged);

      return Task.FromResult(unavailable && lastSyncNode == null && fileSyncRecord == null);
    }
  }
}
