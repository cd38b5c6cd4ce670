/*
 * Matches a previously synced folder that is deleted in the cloud while its local copy is not
 * empty and the database reports unsynced children under its local path. When it matches, the
 * late-bound RecreateCloudFolderOperation handed to the base applies. The guards require a folder
 * node, a sync record with a local path, and a last synced node before any service is queried.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  public class TrashedInCloudFolderWithUnsyncedChildrenRule : CloudRule
  {
    private readonly INodeService _nodeService;
    private readonly IFilesSyncDatabase _filesSyncDatabase;
    private readonly IFileSystemFilter _fileSystemFilter;

    public TrashedInCloudFolderWithUnsyncedChildrenRule(LateBound<RecreateCloudFolderOperation> op, INodeService nodeService, IFilesSyncDatabase filesSyncDatabase, IFileSystemFilter fileSystemFilter) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
      if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase));
      if (fileSystemFilter == null) throw new ArgumentNullException(nameof(fileSystemFilter));
      this._nodeService = nodeService;
      this._filesSyncDatabase = filesSyncDatabase;
      this._fileSystemFilter = fileSystemFilter;
    }
    public override async Task<bool> IsMatch([NotNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (cloudNode == null) throw new ArgumentNullException(nameof(cloudNode));
      if (cloudNode.Kind != "FOLDER")
      {
        return false;
      }
      if (fileSyncRecord == null || fileSyncRecord.LocalPath == null)
      {
        return false; //local folder didn't exist before
      }
      // A folder with no last synced node is not handled by this rule.
      if (lastSyncNode == null)
      {
        return false;
      }

      // The deletion lookup, the emptiness test and the database query all run before their
      // results are combined, whatever each returns.
      var nodeIsDeleted = await this._nodeService.IsNodeDeleted(cloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);

      // Despite its name, this flag is true when the filter reports the folder as not empty, so an
      // empty local folder never matches.
      var localFolderExists = !this._fileSystemFilter.IsFolderEmpty(fileSyncRecord.LocalPath);

      var hasUnsyncedChildren = this._filesSyncDatabase.HasUnsyncedChildren(fileSyncRecord.LocalPath);

      // Example: a deleted node, a non-empty local folder and one unsynced child in the database
      // give true. If the folder were empty, the result would be false.
      return localFolderExists && nodeIsDeleted && hasUnsyncedChildren;
    }
  }
}
