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
  /// Matches a synced file whose cloud node selective sync no longer covers while the local copy
  /// is still on disk: the local copy is removed, as the customer took it out of the sync folder.
  /// </summary>
  public class DeleteLocalUnselectedSyncedFileCloudRule : CloudRule
  {
    private readonly ISelectiveSyncService _selectiveSyncService;
    private readonly IFileSystem _fileSystem;

    public DeleteLocalUnselectedSyncedFileCloudRule(LateBound<DeleteLocalFileOperation> op, ISelectiveSyncService selectiveSyncService, IFileSystem fileSystem) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      _selectiveSyncService = selectiveSyncService ?? throw new ArgumentNullException(nameof(selectiveSyncService));
      _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
    }

    public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (cloudNode?.Kind != "FILE" || lastSyncNode == null || fileSyncRecord?.LocalPath == null || fileSyncRecord.Status != SyncStatus.Synced)
      {
        return false;
      }

      if (!_fileSystem.Exists(fileSyncRecord.LocalPath))
      {
        return false;
      }

      // A local copy changed since the sync is kept for the conflict rules.
      var local = _fileSystem.GetPath(fileSyncRecord.LocalPath);
      if (local == null || local.Size != fileSyncRecord.Size)
      {
        return false;
      }

      return !await _selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false);
    }
  }
}
