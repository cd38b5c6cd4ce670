using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// Matches a synced folder whose cloud node selective sync no longer covers while the local copy
  /// is still on disk: the local copy is removed, as the customer took it out of the sync folder.
  /// </summary>
  public class DeleteLocalUnselectedSyncedFolderCloudRule : CloudRule
  {
    private readonly ISelectiveSyncService _selectiveSyncService;
    private readonly IFilesSyncDatabase _filesSyncDatabase;
    private readonly IFileSystem _fileSystem;

    public DeleteLocalUnselectedSyncedFolderCloudRule(LateBound<DeleteLocalFolderOperation> op, ISelectiveSyncService selectiveSyncService, IFilesSyncDatabase filesSyncDatabase, IFileSystem fileSystem) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      _selectiveSyncService = selectiveSyncService ?? throw new ArgumentNullException(nameof(selectiveSyncService));
      _filesSyncDatabase = filesSyncDatabase ?? throw new ArgumentNullException(nameof(filesSyncDatabase));
      _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
    }

    public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (cloudNode?.Kind != "FOLDER" || lastSyncNode == null || fileSyncRecord?.LocalPath == null || fileSyncRecord.Status != SyncStatus.Synced)
      {
        return false;
      }

      if (!_fileSystem.Exists(fileSyncRecord.LocalPath))
      {
        return false;
      }

      // A folder holding items not synced yet is kept, so no local work is lost.
      if (_filesSyncDatabase.HasUnsyncedChildren(fileSyncRecord.LocalPath))
      {
        return false;
      }

      return !await _selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false);
    }
  }
}
