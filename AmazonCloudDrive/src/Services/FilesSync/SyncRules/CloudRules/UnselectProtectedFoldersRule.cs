/*
 * Finds protected cloud folders that are still selected and issues an UnselectFolderOperation
 * marked with the ProtectedFolder reason. IsMatch filters on kind, protected flag and
 * availability, then asks the selective sync service. GetOperation takes the operation from the
 * base and sets its Reason.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// Matches a protected cloud folder that is still selected: it is taken out of the selection,
  /// so its contents never come into the sync folder.
  /// </summary>
  public class UnselectProtectedFoldersRule : CloudRule
  {
    private readonly ISelectiveSyncService _selectiveSyncService;

    public UnselectProtectedFoldersRule(LateBound<UnselectFolderOperation> op, ISelectiveSyncService selectiveSyncService) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      _selectiveSyncService = selectiveSyncService ?? throw new ArgumentNullException(nameof(selectiveSyncService));
    }

    public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      // A null node fails the kind check. Trashed or otherwise unavailable protected folders are
      // not unselected here.
      if (cloudNode?.Kind != NodeKind.Folder || !cloudNode.ProtectedFolder || cloudNode.Status != NodeStatus.Available)
      {
        return false;
      }

      // A folder that is already unselected gives false, so the rule stops matching once its
      // operation has taken effect.
      return await _selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false);
    }

    public override Operation GetOperation([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord)
    {
      // The constructor accepts only a LateBound<UnselectFolderOperation>, which is the type this
      // cast expects.
      var operation = (UnselectFolderOperation)base.GetOperation(cloudNode, lastSyncNode, fileSyncRecord);
      // SetErroredWhenPathConflictsWithProtectedFolderRule looks up excluded folders by path and
      // matches on this reason.
      operation.Reason = ExcludedFolderReason.ProtectedFolder;
      return operation;
    }
  }
}
