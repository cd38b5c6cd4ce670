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
  /// The shared match of the move and rename rules, file and folder, of a local copy: a synced node of
  /// the kind, moved into another folder (or renamed in the same one) in the cloud since the last
  /// sync, whose local copy is still at its old path and whose new local path is free.
  /// </summary>
  public abstract class LocalCopyFollowsCloudRuleBase : CloudRule
  {
    private readonly ISyncPathMapper _pathMapper;
    private readonly IFileSystem _fileSystem;
    private readonly string _kind;
    private readonly bool _rename;

    protected LocalCopyFollowsCloudRuleBase(LateBound<Operation> op, ISyncPathMapper pathMapper, IFileSystem fileSystem, string kind, bool rename) : base(op)
    {
      _kind = kind;
      _rename = rename;
      if (op == null) throw new ArgumentNullException(nameof(op));
      _pathMapper = pathMapper ?? throw new ArgumentNullException(nameof(pathMapper));
      _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
    }

    public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (cloudNode?.Kind != _kind || cloudNode.Status != NodeStatus.Available || lastSyncNode == null || fileSyncRecord?.LocalPath == null)
      {
        return false;
      }

      var sameParents = (cloudNode.Parents ?? Enumerable.Empty<string>()).OrderBy(p => p).SequenceEqual((lastSyncNode.Parents ?? Enumerable.Empty<string>()).OrderBy(p => p));
      var changed = _rename ? sameParents && cloudNode.Name != lastSyncNode.Name : !sameParents;
      if (!changed || !_fileSystem.Exists(fileSyncRecord.LocalPath))
      {
        return false;
      }

      var localPath = await _pathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);
      return localPath != fileSyncRecord.LocalPath && !_fileSystem.Exists(localPath);
    }
  }
}
