/*
 * Flags a cloud node with TransferError.PathCollision when the local path it maps to is already
 * held by the sync record of a different, live node. IsMatch runs a chain of early exits that each
 * return false, and it queries the node, selective sync, path mapping, metadata and database
 * services in turn. GetOperation then builds a SetStatusToErroredOperation that shares this rule's
 * database, logger, path mapper and node service. The class implements the local, cloud and
 * operation rule interfaces directly instead of deriving from a rule base.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using Serilog;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  public class SetErroredWhenNodeCollidesWithLocalPathRule : ILocalRule, IOperationRule, IRule, ICloudRule
  {
    private readonly IFilesSyncDatabase _filesSyncDatabase;
    private readonly ILogger _logger;
    private readonly ISyncPathMapper _pathMapper;
    private readonly ISelectiveSyncService _selectiveSyncService;
    private readonly IFilesSyncMetadata _metadata;
    private readonly INodeService _nodeService;
    private readonly IFileSystem _fileSystem;

    public SetErroredWhenNodeCollidesWithLocalPathRule(IFilesSyncDatabase filesSyncDatabase, ILogger logger, ISyncPathMapper pathMapper, ISelectiveSyncService selectiveSyncService, IFilesSyncMetadata metadata, INodeService nodeService, IFileSystem fileSystem)
    {
      if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase));
      if (logger == null) throw new ArgumentNullException(nameof(logger));
      if (pathMapper == null) throw new ArgumentNullException(nameof(pathMapper));
      if (selectiveSyncService == null) throw new ArgumentNullException(nameof(selectiveSyncService));
      if (metadata == null) throw new ArgumentNullException(nameof(metadata));
      if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
      if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
      this._filesSyncDatabase = filesSyncDatabase;
      this._logger = logger;
      this._pathMapper = pathMapper;
      this._selectiveSyncService = selectiveSyncService;
      this._metadata = metadata;
      this._nodeService = nodeService;
      this._fileSystem = fileSystem;
    }
    public async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (cloudNode == null)
      {
        return false;
      }

      // Events carrying the FileSystem flag never match, even when it is combined with other
      // flags.
      if ((syncEvent.EventSource & EventSource.FileSystem) == EventSource.FileSystem)
      {
        return false;
      }

      // A deleted node cannot collide, and an unselected node is skipped by the next check.
      var nodeIsDeleted = await this._nodeService.IsNodeDeleted(cloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);

      if (nodeIsDeleted)
      {
        return false;
      }

      var nodeIsSelected = await this._selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false);

      if (!nodeIsSelected)
      {
        return false;
      }

      var localPath = await this._pathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);

      // If the metadata stored for the mapped path already names this node, the path belongs to it
      // and there is no collision.
      var metadataRecord = this._metadata.Get(localPath);

      if (metadataRecord != null && metadataRecord.NodeId == cloudNode.NodeId)
      {
        return false;
      }

      var collidingRecord = this._filesSyncDatabase.GetFileByLocalPath(localPath);

      // The null-conditional covers both cases: no record at the path, or a record without a node
      // id. A record carrying this node's own id is not a competing owner either.
      if (collidingRecord?.NodeId == null || collidingRecord.NodeId == cloudNode.NodeId)
      {
        return false;
      }

      Node collidingRecordNode;

      // If the other record's node cannot be found, its claim on the path is ignored.
      try
      {
        collidingRecordNode = await this._nodeService.GetNode(collidingRecord.NodeId, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
      }
      catch (NodeNotFoundException)
      {
        return false;
      }

      var collidingRecordNodeIsDeleted = await this._nodeService.IsNodeDeleted(collidingRecordNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);

      if (collidingRecordNode == null || collidingRecordNodeIsDeleted)
      {
        return false;
      }

      // The other record counts only if it still sits where its node maps. If the node now maps
      // elsewhere, the record's path is out of date and no collision is reported.
      var expectedLocalPath = await this._pathMapper.GetLocalPath(collidingRecordNode).ConfigureAwait(false);

      if (expectedLocalPath != collidingRecord.LocalPath)
      {
        return false;
      }

      // For events carrying the Database flag, a pending delete is never flagged. A record still
      // pointing at a different existing file of its own is also not flagged.
      if ((syncEvent.EventSource & EventSource.Database) == EventSource.Database)
      {
        if (fileSyncRecord?.TransferType == SyncTransferType.Delete)
        {
          return false;
        }

        // Example: this record's path is a.txt, the node now maps to b.txt, and another node holds
        // b.txt. If a.txt exists and is not the other node's expected path, the node still has its
        // own local file, so the rule returns false.
        var pathInRecordIsDifferent = fileSyncRecord?.LocalPath != null && fileSyncRecord.LocalPath != localPath;

        var pathInRecordExists = pathInRecordIsDifferent && this._fileSystem.Exists(fileSyncRecord.LocalPath);

        var pathInRecordRefersToTheOtherNode = pathInRecordExists && fileSyncRecord.LocalPath != expectedLocalPath;

        if (pathInRecordRefersToTheOtherNode)
        {
          return false;
        }
      }
      // Reaching here means this node and a different, live, correctly placed node claim the same
      // local path.
      return true;
    }

    public Operation GetOperation([NotNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord)
    {
      if (cloudNode == null) throw new ArgumentNullException(nameof(cloudNode));
      // Both nodes and the record are set as initializer properties, and the error kind is fixed
      // to PathCollision.
      return new SetStatusToErroredOperation(this._filesSyncDatabase, this._logger, TransferError.PathCollision, this._pathMapper, this._nodeService) { CloudNode = cloudNode, LastSyncNode = lastSyncNode, FileRecord = fileSyncRecord };
    }
  }
}
