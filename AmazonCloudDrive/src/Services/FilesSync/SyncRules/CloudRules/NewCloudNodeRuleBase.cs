/*
 * Decides whether an available cloud node of one kind is new to this side and should be created
 * locally. IsMatch runs its checks from cheapest to dearest: it reads the node and record fields
 * first, then maps the path and checks the disk, and asks the selective sync service last. A match
 * needs no sync history, nothing at the local path and a selected node.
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
  /// The shared match of DownloadFileRule and CreateLocalFolderRule: a new cloud node of the given kind.
  /// </summary>
  public abstract class NewCloudNodeRuleBase : CloudRule
  {
    private readonly ISelectiveSyncService _selectiveSyncService;
    private readonly ISyncPathMapper _pathMapper;
    private readonly IFileSystem _fileSystem;

    private readonly string _kind;

    protected NewCloudNodeRuleBase(LateBound<Operation> op, ISelectiveSyncService selectiveSyncService, ISyncPathMapper pathMapper, IFileSystem fileSystem, string kind) : base(op)
    {
      _kind = kind;
      if (op == null) throw new ArgumentNullException(nameof(op));
      _selectiveSyncService = selectiveSyncService ?? throw new ArgumentNullException(nameof(selectiveSyncService));
      _pathMapper = pathMapper ?? throw new ArgumentNullException(nameof(pathMapper));
      _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
    }

    public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      // A null cloud node has a null Kind, which differs from any non-null _kind, so it fails here
      // before Status is read.
      if (cloudNode?.Kind != _kind || cloudNode.Status != NodeStatus.Available)
      {
        return false;
      }

      // Either a last-synced node or a LastSynced time means the item was synced before, so it is
      // not new.
      if (lastSyncNode != null || fileSyncRecord?.LastSynced != null)
      {
        return false;
      }

      // The record's own path wins. The path mapper is asked only when there is no record or the
      // record has no path.
      var localPath = fileSyncRecord?.LocalPath ?? await _pathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);
      // Anything already at the target path blocks the match.
      if (_fileSystem.Exists(localPath))
      {
        return false;
      }

      return await _selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false);
    }
  }
}
