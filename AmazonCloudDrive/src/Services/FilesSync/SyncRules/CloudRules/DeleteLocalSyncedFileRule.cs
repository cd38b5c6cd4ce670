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
  /// <summary>
  /// File variant of the synced-delete rule: a synced file deleted in the cloud goes to the local
  /// trash, where the customer can still get it back.
  /// </summary>
  public class DeleteLocalSyncedFileRule : DeleteLocalSyncedRuleBase
  {
    public DeleteLocalSyncedFileRule(LateBound<MoveLocalFileToTrashOperation> op, INodeService nodeService, IFileSystem fileSystem) : base(op, nodeService, fileSystem)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
    }

    public override Task<bool> IsMatch([NotNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (cloudNode == null) throw new ArgumentNullException(nameof(cloudNode));
      if (cloudNode.Kind == "FILE")
      {
        return base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken);
      }

      return Task.FromResult(false);
    }
  }
}
