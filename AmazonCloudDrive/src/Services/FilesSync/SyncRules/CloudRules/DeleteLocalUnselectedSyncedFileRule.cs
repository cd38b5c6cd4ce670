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
  /// A local rule: a synced file whose folder was taken out of the sync folder is deleted from the
  /// disk; the cloud keeps it.
  /// </summary>
  public class DeleteLocalUnselectedSyncedFileRule : LocalRule
  {
    private readonly ISelectiveSyncService _selectiveSyncService;
    private readonly IFileSystem _fileSystem;

    public DeleteLocalUnselectedSyncedFileRule(LateBound<DeleteLocalFileOperation> op, ISelectiveSyncService selectiveSyncService, IFileSystem fileSystem) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      if (selectiveSyncService == null) throw new ArgumentNullException(nameof(selectiveSyncService));
      if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
      this._selectiveSyncService = selectiveSyncService;
      this._fileSystem = fileSystem;
    }

    public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (fileSyncRecord?.LocalPath == null || fileSyncRecord.TargetType != TargetType.File)
      {
        return false;
      }

      // Only what was synced has its copy in the cloud, so only that may go from the disk.
      if (fileSyncRecord.Status != SyncStatus.Synced || !fileSyncRecord.LastSynced.HasValue)
      {
        return false;
      }

      // A copy changed on disk since the sync is not deleted: IgnoreLocalUnselectedFileRule keeps
      // it.
      var localFile = this._fileSystem.GetPath(fileSyncRecord.LocalPath);
      if (localFile == null || !localFile.Exists || localFile.Size != fileSyncRecord.Size || !localFile.ModifiedDate.EqualToSeconds(fileSyncRecord.ModifiedDate))
      {
        return false;
      }

      // Left out either by its local path or by its cloud folder.
      var selected = this._selectiveSyncService.IsRecordSelected(fileSyncRecord)
                     && (cloudNode == null || await this._selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false));

      return !selected;
    }
  }
}
