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
  /// Matches a cloud node selective sync leaves out that has nothing on disk: it stays in the
  /// cloud only. Unselected items with a local copy go on to the delete rules below.
  /// </summary>
  public class DoNothingWithUnselectedNodeRule : CloudRule
  {
    private readonly ISelectiveSyncService _selectiveSyncService;
    private readonly IFileSystem _fileSystem;

    public DoNothingWithUnselectedNodeRule(LateBound<DoNothingOperation> op, ISelectiveSyncService selectiveSyncService, IFileSystem fileSystem) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      _selectiveSyncService = selectiveSyncService ?? throw new ArgumentNullException(nameof(selectiveSyncService));
      _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
    }

    public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (cloudNode == null)
      {
        return false;
      }

      if (fileSyncRecord?.LocalPath != null && _fileSystem.Exists(fileSyncRecord.LocalPath))
      {
        return false;
      }

      return !await _selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false);
    }
  }
}
