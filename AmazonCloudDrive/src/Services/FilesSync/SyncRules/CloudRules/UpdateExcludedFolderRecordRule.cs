/*
 * Matches an available cloud folder that has an excluded-folder record under its node id, when
 * that record's name or local path no longer matches the folder's current name or mapped local
 * path. The checks go from cheap to costly: kind and status first, then the database lookup, then
 * the async path mapping, so a path is mapped only for excluded folders.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// Matches an excluded cloud folder renamed or moved in the cloud: its excluded-folder record
  /// still holds the old name or path and is brought up to date.
  /// </summary>
  public class UpdateExcludedFolderRecordRule : CloudRule
  {
    private readonly IFilesSyncDatabase _filesSyncDatabase;
    private readonly ISyncPathMapper _pathMapper;

    public UpdateExcludedFolderRecordRule(LateBound<UpdateExcludedFolderRecordOperation> op, IFilesSyncDatabase filesSyncDatabase, ISyncPathMapper pathMapper) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      _filesSyncDatabase = filesSyncDatabase ?? throw new ArgumentNullException(nameof(filesSyncDatabase));
      _pathMapper = pathMapper ?? throw new ArgumentNullException(nameof(pathMapper));
    }

    public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      // A null node gives a null Kind, which is not Folder, so the method returns before Status is
      // read.
      if (cloudNode?.Kind != NodeKind.Folder || cloudNode.Status != NodeStatus.Available)
      {
        return false;
      }

      var excludedFolder = _filesSyncDatabase.GetExcludedFolderByNodeId(cloudNode.NodeId);
      if (excludedFolder == null)
      {
        return false;
      }

      // Both sides are compared with plain string inequality, so the mapped path is first put into
      // trailing-slash form to match the form the record is assumed to store.
      var localPath = PathEx.NormalizePathWithTrailingSlash(await _pathMapper.GetLocalPath(cloudNode).ConfigureAwait(false));
      return excludedFolder.Name != cloudNode.Name || excludedFolder.Path != localPath;
    }
  }
}
