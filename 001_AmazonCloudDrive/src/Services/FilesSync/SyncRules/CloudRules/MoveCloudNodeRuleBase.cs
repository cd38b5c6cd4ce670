using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// The shared match of the file and folder rules of this name: TargetType and node kind pick the side.
  /// </summary>
  public abstract class MoveCloudNodeRuleBase : LocalRule
  {
    private readonly IFileSystem _fileSystem;
    private readonly IFilesSyncDatabase _filesSyncDatabase;

    private readonly TargetType _targetType;
    private readonly string _kind;

    protected MoveCloudNodeRuleBase(LateBound<Operation> op, IFileSystem fileSystem, IFilesSyncDatabase filesSyncDatabase, TargetType targetType, string kind) : base(op)
    {
      this._targetType = targetType;
      this._kind = kind;
      if (op == null) throw new ArgumentNullException(nameof(op));
      if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
      if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase));
      this._fileSystem = fileSystem;
      this._filesSyncDatabase = filesSyncDatabase;
    }

    public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (fileSyncRecord?.LocalPath == null || fileSyncRecord.TargetType != this._targetType)
      {
        return Task.FromResult(false);
      }

      // Only an item synced before can have moved away from where it was synced. A node trashed
      // in the cloud meanwhile still matches: the conflict rules then pick the cloud side.
      if (cloudNode == null || lastSyncNode == null || cloudNode.Kind != this._kind)
      {
        return Task.FromResult(false);
      }

      if (!this._fileSystem.Exists(fileSyncRecord.LocalPath))
      {
        return Task.FromResult(false);
      }

      // The cloud folder of the local parent; an unsynced parent has none yet, and the item waits
      // for it.
      var parentNodeId = this._filesSyncDatabase.GetNodeIdByLocalPath(fileSyncRecord.LocalParentPath);
      if (parentNodeId == null)
      {
        return Task.FromResult(false);
      }

      // Without the parents it was synced under, a move cannot be told.
      if (lastSyncNode.Parents == null || lastSyncNode.Parents.Count == 0)
      {
        return Task.FromResult(false);
      }

      var sameParent = lastSyncNode.Parents.Contains(parentNodeId);

      return Task.FromResult(!sameParent);
    }
  }
}
