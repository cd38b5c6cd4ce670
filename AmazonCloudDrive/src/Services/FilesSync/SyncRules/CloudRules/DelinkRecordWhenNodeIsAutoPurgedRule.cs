/*
 * Matches cloud nodes with status "PURGED" so that the late-bound DelinkRecordOperation can detach
 * the sync record. A purged node matches only when its purge reason is set and is neither "MANUAL"
 * nor "EXPIRED_TRASH". For example, reason "MANUAL" gives false, and a null or empty reason also
 * gives false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  public class DelinkRecordWhenNodeIsAutoPurgedRule : CloudRule
  {
    public DelinkRecordWhenNodeIsAutoPurgedRule(LateBound<DelinkRecordOperation> op) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
    }

    public override Task<bool> IsMatch([NotNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (cloudNode == null) throw new ArgumentNullException(nameof(cloudNode));
      // Any node that is not purged, including a trashed one, is never matched here.
      if (cloudNode.Status != "PURGED")
      {
        return Task.FromResult(false);
      }

      var wasPurgedByUser = !string.IsNullOrEmpty(cloudNode.PurgeReason) && cloudNode.PurgeReason != "MANUAL" && cloudNode.PurgeReason != "EXPIRED_TRASH";

      return Task.FromResult(wasPurgedByUser);
    }

  }
}
