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
  /// When the customer keeps new cloud folders out of the sync folder, matches a folder created in
  /// the cloud at the top of the sync folder since that setting last changed, never synced and not
  /// on disk: it is taken out of the selection instead of being created locally.
  /// </summary>
  public class UnselectNewCloudFoldersRule : CloudRule
  {
    private readonly ICustomerSettings _customerSettings;
    private readonly IFilesSyncDatabase _filesSyncDatabase;
    private readonly IFileSystem _fileSystem;

    public UnselectNewCloudFoldersRule(LateBound<UnselectFolderOperation> op, ICustomerSettings customerSettings, IFilesSyncDatabase filesSyncDatabase, IFileSystem fileSystem) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
      _filesSyncDatabase = filesSyncDatabase ?? throw new ArgumentNullException(nameof(filesSyncDatabase));
      _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
    }

    public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (!_customerSettings.ExcludeNewCloudFolders || cloudNode?.Kind != NodeKind.Folder || cloudNode.Status != NodeStatus.Available)
      {
        return Task.FromResult(false);
      }

      // A folder synced before, or one the customer has on disk, is his and stays selected.
      if (lastSyncNode != null || fileSyncRecord?.LastSynced != null || (fileSyncRecord?.LocalPath != null && _fileSystem.Exists(fileSyncRecord.LocalPath)))
      {
        return Task.FromResult(false);
      }

      var rootNodeId = _filesSyncDatabase.SyncRootNodeId;
      if (rootNodeId == null || cloudNode.Parents?.Contains(rootNodeId) != true)
      {
        return Task.FromResult(false);
      }

      var since = _filesSyncDatabase.ExcludedFoldersLastModified ?? DateTimeOffset.MinValue;
      return Task.FromResult(cloudNode.CreatedDate > since && _filesSyncDatabase.GetExcludedFolderByNodeId(cloudNode.NodeId) == null);
    }

    public override Operation GetOperation([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord)
    {
      var operation = (UnselectFolderOperation)base.GetOperation(cloudNode, lastSyncNode, fileSyncRecord);
      operation.Reason = ExcludedFolderReason.NewCloudFolder;
      return operation;
    }
  }
}
