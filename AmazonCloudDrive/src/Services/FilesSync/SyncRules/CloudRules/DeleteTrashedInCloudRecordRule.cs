/*
 * Decides whether the record of a node deleted in the cloud can be dropped. It needs a cloud node
 * and a record, no local item on disk, and the node service reporting the node deleted. Running
 * the disk check before the service call means a live local copy stops the match before any
 * lookup.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// Matches the record of a node deleted in the cloud whose local copy is gone too: both sides
  /// agree, so only the record is left to drop.
  /// </summary>
  public class DeleteTrashedInCloudRecordRule : CloudRule
  {
    private readonly INodeService _nodeService;
    private readonly IFileSystem _fileSystem;

    public DeleteTrashedInCloudRecordRule(LateBound<DeleteRecordOperation> op, INodeService nodeService, IFileSystem fileSystem) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      _nodeService = nodeService ?? throw new ArgumentNullException(nameof(nodeService));
      _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
    }

    public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      // Without both a node and a record, there is nothing to drop.
      if (cloudNode == null || fileSyncRecord == null)
      {
        return false;
      }

      // A null LocalPath counts as gone. A copy still on disk means the two sides disagree, so
      // this rule does not match.
      if (fileSyncRecord.LocalPath != null && _fileSystem.Exists(fileSyncRecord.LocalPath))
      {
        return false;
      }

      // This check comes after the cheaper ones because, with NetworkIfNotInDatabase, it may reach
      // the network.
      return await _nodeService.IsNodeDeleted(cloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
    }
  }
}
