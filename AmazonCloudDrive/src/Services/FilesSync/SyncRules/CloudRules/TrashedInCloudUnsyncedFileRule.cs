/*
 * Narrows the unsynced-trashed-in-cloud check of TrashedInCloudUnsyncedRuleBase to file nodes and
 * pairs it with the late-bound ClearMetadataOperation. Nodes whose Kind is "FILE" are decided
 * entirely by the base class, and every other kind returns false without consulting it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  public class TrashedInCloudUnsyncedFileRule : TrashedInCloudUnsyncedRuleBase
  {
    public TrashedInCloudUnsyncedFileRule(LateBound<ClearMetadataOperation> op, IFileSystem fileSystem, INodeService nodeService) : base(op, fileSystem, nodeService)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
      if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
    }
    public override Task<bool> IsMatch([NotNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (cloudNode == null) throw new ArgumentNullException(nameof(cloudNode));
      if (cloudNode?.Kind == "FILE")
      {
        // The base task is returned without awaiting, so its result, exceptions and cancellation
        // reach the caller unchanged.
        return base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken);
      }

      return Task.FromResult(false);
    }
  }
}
