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
  /// The shared match of the move and rename rules, file and folder: a synced item still on disk (its
  /// local parent's cloud folder, null while not synced, tells where it is); TargetType and node
  /// kind pick the side, Changed the change.
  /// </summary>
  public abstract class SyncedLocalNodeRuleBase : LocalRule
  {
    private readonly IFileSystem _fileSystem;
    private readonly IFilesSyncDatabase _filesSyncDatabase;

    private readonly TargetType _targetType;
    private readonly string _kind;

    protected SyncedLocalNodeRuleBase(LateBound<Operation> op, IFileSystem fileSystem, IFilesSyncDatabase filesSyncDatabase, TargetType targetType, string kind) : base(op)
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

      // The cloud folder of the local parent; a parent not synced yet has none: an item moved
      // under it has moved all the same, and its operation waits for the folder (CanRun).
      var parentNodeId = this._filesSyncDatabase.GetNodeIdByLocalPath(fileSyncRecord.LocalParentPath);

      return Task.FromResult(Changed(parentNodeId, lastSyncNode, fileSyncRecord));
    }

    /// <summary>Whether the item changed, in this rule's way, from where and how it was synced.</summary>
    protected abstract bool Changed(string parentNodeId, Node lastSyncNode, FilesSyncRecord fileSyncRecord);
  }
}
