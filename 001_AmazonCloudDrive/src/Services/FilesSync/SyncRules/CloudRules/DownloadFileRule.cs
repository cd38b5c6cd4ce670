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
  /// Matches an available, selected cloud file never synced to this side and absent from its local
  /// path: it is downloaded. A file synced before and gone locally is a local delete, left to the
  /// local rules.
  /// </summary>
  public class DownloadFileRule : CloudRule
  {
    private readonly ISelectiveSyncService _selectiveSyncService;
    private readonly ISyncPathMapper _pathMapper;
    private readonly IFileSystem _fileSystem;

    public DownloadFileRule(LateBound<DownloadFileOperation> op, ISelectiveSyncService selectiveSyncService, ISyncPathMapper pathMapper, IFileSystem fileSystem) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      _selectiveSyncService = selectiveSyncService ?? throw new ArgumentNullException(nameof(selectiveSyncService));
      _pathMapper = pathMapper ?? throw new ArgumentNullException(nameof(pathMapper));
      _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
    }

    public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (cloudNode?.Kind != NodeKind.File || cloudNode.Status != NodeStatus.Available)
      {
        return false;
      }

      if (lastSyncNode != null || fileSyncRecord?.LastSynced != null)
      {
        return false;
      }

      var localPath = fileSyncRecord?.LocalPath ?? await _pathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);
      if (_fileSystem.Exists(localPath))
      {
        return false;
      }

      return await _selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false);
    }
  }
}
