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
  /// A local rule: a synced file renamed in place on disk (same parent, a name other than the last
  /// synced one) is renamed in the cloud.
  /// </summary>
  public class RenameCloudFileRule : LocalRule
  {
    private readonly IFileSystem _fileSystem;
    private readonly IFilesSyncDatabase _filesSyncDatabase;

    public RenameCloudFileRule(LateBound<RenameCloudFileOperation> op, IFileSystem fileSystem, IFilesSyncDatabase filesSyncDatabase) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
      if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase));
      this._fileSystem = fileSystem;
      this._filesSyncDatabase = filesSyncDatabase;
    }

    public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (fileSyncRecord?.LocalPath == null || fileSyncRecord.TargetType != TargetType.File)
      {
        return Task.FromResult(false);
      }

      // Only an item synced before can have moved away from where it was synced. A node trashed
      // in the cloud meanwhile still matches: the conflict rules then pick the cloud side.
      if (cloudNode == null || lastSyncNode == null || cloudNode.Kind != "FILE")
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

      var sameParent = lastSyncNode.Parents?.Contains(parentNodeId) == true;

      return Task.FromResult(sameParent && fileSyncRecord.LocalName.GetCloudName() != lastSyncNode.Name);
    }
  }
}
