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
  /// Matches an item deleted in the cloud whose local copy was synced and is still on disk: the
  /// local copy is removed too. Subclasses narrow it to a node kind.
  /// </summary>
  public abstract class DeleteLocalSyncedRuleBase : CloudRule
  {
    private readonly INodeService _nodeService;
    private readonly IFileSystem _fileSystem;

    protected DeleteLocalSyncedRuleBase(LateBound<Operation> op, INodeService nodeService, IFileSystem fileSystem) : base(op)
    {
      _nodeService = nodeService ?? throw new ArgumentNullException(nameof(nodeService));
      _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
    }

    public override async Task<bool> IsMatch([NotNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (cloudNode == null) throw new ArgumentNullException(nameof(cloudNode));

      // Only a record that was synced before and still has its local item, unchanged since, is
      // deleted locally.
      if (fileSyncRecord?.LocalPath == null || lastSyncNode == null)
      {
        return false;
      }

      if (!_fileSystem.Exists(fileSyncRecord.LocalPath) || HoldsUnsyncedChanges(fileSyncRecord, _fileSystem))
      {
        return false;
      }

      return await _nodeService.IsNodeDeleted(cloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
    }

    /// <summary>
    /// Whether the local copy holds what the cloud lacks: never synced, or a file whose size changed
    /// since its record was written. The record's status tells nothing here: an operation waiting for
    /// its turn, one following the cloud too, leaves it Waiting.
    /// </summary>
    internal static bool HoldsUnsyncedChanges(FilesSyncRecord fileSyncRecord, IFileSystem fileSystem)
    {
      if (!fileSyncRecord.LastSynced.HasValue)
      {
        return true;
      }

      return fileSyncRecord.TargetType == TargetType.File && fileSystem.GetPath(fileSyncRecord.LocalPath)?.Size != fileSyncRecord.Size;
    }
  }
}
