using System;
using System.Linq;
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
  /// Matches a synced file moved into another folder in the cloud since the last sync, whose local copy is
  /// still at its old path and whose new local path is free: the local copy follows.
  /// </summary>
  public class MoveLocalFileRule : CloudRule
  {
    private readonly ISyncPathMapper _pathMapper;
    private readonly IFileSystem _fileSystem;

    public MoveLocalFileRule(LateBound<MoveLocalFileOperation> op, ISyncPathMapper pathMapper, IFileSystem fileSystem) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      _pathMapper = pathMapper ?? throw new ArgumentNullException(nameof(pathMapper));
      _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
    }

    public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (cloudNode?.Kind != NodeKind.File || cloudNode.Status != NodeStatus.Available || lastSyncNode == null || fileSyncRecord?.LocalPath == null)
      {
        return false;
      }

      var sameParents = (cloudNode.Parents ?? Enumerable.Empty<string>()).OrderBy(p => p).SequenceEqual((lastSyncNode.Parents ?? Enumerable.Empty<string>()).OrderBy(p => p));
      var moved = !sameParents;
      if (!moved || !_fileSystem.Exists(fileSyncRecord.LocalPath))
      {
        return false;
      }

      var localPath = await _pathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);
      return localPath != fileSyncRecord.LocalPath && !_fileSystem.Exists(localPath);
    }
  }
}
