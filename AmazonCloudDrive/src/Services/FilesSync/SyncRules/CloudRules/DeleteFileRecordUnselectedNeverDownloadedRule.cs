/*
 * Decides whether the record of a cloud node should be dropped. It matches only when there is a
 * cloud node and a record, the node has no last-sync copy and the record no LastSynced time,
 * nothing sits at the record's local path, and selective sync leaves the node out. The in-memory
 * checks come first, then the disk, then the selective-sync call.
 */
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
  /// Matches the record of a cloud node that selective sync no longer covers and that was never
  /// downloaded (never synced, nothing on disk): the record is dropped.
  /// </summary>
  public class DeleteFileRecordUnselectedNeverDownloadedRule : CloudRule
  {
    private readonly ISelectiveSyncService _selectiveSyncService;
    private readonly IFileSystem _fileSystem;

    public DeleteFileRecordUnselectedNeverDownloadedRule(LateBound<DeleteRecordOperation> op, ISelectiveSyncService selectiveSyncService, IFileSystem fileSystem) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      _selectiveSyncService = selectiveSyncService ?? throw new ArgumentNullException(nameof(selectiveSyncService));
      _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
    }

    public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      // A last-sync node or a LastSynced time means the node was synced once, which this rule does
      // not cover.
      if (cloudNode == null || fileSyncRecord == null || lastSyncNode != null || fileSyncRecord.LastSynced.HasValue)
      {
        return false;
      }

      // A null LocalPath counts as nothing on disk. If the path exists, the record is kept along
      // with its local item.
      if (fileSyncRecord.LocalPath != null && _fileSystem.Exists(fileSyncRecord.LocalPath))
      {
        return false;
      }

      // This is the only awaited call, so it runs last. A node that is still selected keeps its
      // record.
      return !await _selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false);
    }
  }
}
