using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// A local rule: a synced folder taken out of the sync folder is deleted from the disk, unless it
  /// holds items not synced yet (IgnoreLocalUnselectedFolderRule keeps those).
  /// </summary>
  public class DeleteLocalUnselectedSyncedFolderRule : LocalRule
  {
    private readonly ISelectiveSyncService _selectiveSyncService;
    private readonly IFileSystem _fileSystem;
    private readonly IFilesSyncDatabase _filesSyncDatabase;

    public DeleteLocalUnselectedSyncedFolderRule(LateBound<DeleteLocalFolderOperation> op, ISelectiveSyncService selectiveSyncService, IFileSystem fileSystem, IFilesSyncDatabase filesSyncDatabase) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      if (selectiveSyncService == null) throw new ArgumentNullException(nameof(selectiveSyncService));
      if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
      this._selectiveSyncService = selectiveSyncService;
      this._fileSystem = fileSystem;
      this._filesSyncDatabase = filesSyncDatabase ?? throw new ArgumentNullException(nameof(filesSyncDatabase));
    }

    public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (fileSyncRecord?.LocalPath == null || fileSyncRecord.TargetType != TargetType.Folder)
      {
        return false;
      }

      // Only what was synced once has its copy in the cloud, so only that may go from the disk
      // (the sync pass hands the record over waiting).
      if (!fileSyncRecord.LastSynced.HasValue)
      {
        return false;
      }

      if (!this._fileSystem.Exists(fileSyncRecord.LocalPath))
      {
        return false;
      }

      // Left out either by its local path or by its cloud folder.
      var selected = this._selectiveSyncService.IsRecordSelected(fileSyncRecord)
                     && (cloudNode == null || await this._selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false));

      return !selected && !this._filesSyncDatabase.HasUnsyncedChildren(fileSyncRecord.LocalPath);
    }
  }
}
