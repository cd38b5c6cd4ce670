using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// Matches an item trashed in the cloud while its local copy holds changes not yet synced: the
  /// local copy is kept and the link to the trashed node is cleared, so it is uploaded again.
  /// </summary>
  public abstract class TrashedInCloudUnsyncedRuleBase : CloudRule
  {
    private readonly IFileSystem _fileSystem;
    private readonly INodeService _nodeService;

    protected TrashedInCloudUnsyncedRuleBase(LateBound<Operation> op, IFileSystem fileSystem, INodeService nodeService) : base(op)
    {
      _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
      _nodeService = nodeService ?? throw new ArgumentNullException(nameof(nodeService));
    }

    public override async Task<bool> IsMatch([NotNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (cloudNode == null) throw new ArgumentNullException(nameof(cloudNode));

      if (fileSyncRecord?.LocalPath == null || !_fileSystem.Exists(fileSyncRecord.LocalPath))
      {
        return false;
      }

      // A synced, unchanged copy holds nothing the cloud lacks; the delete rules handle it.
      if (!DeleteLocalSyncedRuleBase.HoldsUnsyncedChanges(fileSyncRecord, _fileSystem))
      {
        return false;
      }

      return await _nodeService.IsNodeDeleted(cloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
    }
  }
}
