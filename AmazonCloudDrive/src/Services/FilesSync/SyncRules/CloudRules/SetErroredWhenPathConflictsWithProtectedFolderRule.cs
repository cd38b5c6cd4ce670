using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// A local rule: marks a local item errored with ProtectedFolderConflict when its path is the
  /// place of a protected cloud folder, which is never synced, so the item cannot go up there.
  /// </summary>
  public class SetErroredWhenPathConflictsWithProtectedFolderRule : ILocalRule
  {
    private readonly IFilesSyncDatabase _filesSyncDatabase;
    private readonly ILogger _logger;
    private readonly ISyncPathMapper _pathMapper;
    private readonly INodeService _nodeService;
    private readonly IFileSystem _fileSystem;

    public SetErroredWhenPathConflictsWithProtectedFolderRule(IFilesSyncDatabase filesSyncDatabase, ILogger logger, ISyncPathMapper pathMapper, INodeService nodeService, IFileSystem fileSystem)
    {
      if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase));
      if (logger == null) throw new ArgumentNullException(nameof(logger));
      if (pathMapper == null) throw new ArgumentNullException(nameof(pathMapper));
      if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
      if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
      this._filesSyncDatabase = filesSyncDatabase;
      this._logger = logger;
      this._pathMapper = pathMapper;
      this._nodeService = nodeService;
      this._fileSystem = fileSystem;
    }

    public Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (fileSyncRecord?.LocalPath == null)
      {
        return Task.FromResult(false);
      }

      // Cloud events are left to the cloud rules, which take protected folders out of sync.
      if (syncEvent.EventSource.HasFlag(EventSource.CloudDrive))
      {
        return Task.FromResult(false);
      }

      // Nothing local to hold back once the item is gone.
      if (!this._fileSystem.Exists(fileSyncRecord.LocalPath))
      {
        return Task.FromResult(false);
      }

      // The record is linked to the protected folder itself, or its path is where a protected
      // folder was left out of the sync folder.
      if (cloudNode != null && cloudNode.ProtectedFolder)
      {
        return Task.FromResult(true);
      }

      var excludedFolder = this._filesSyncDatabase.GetExcludedFolderByPath(fileSyncRecord.LocalPath);

      return Task.FromResult(excludedFolder?.Reason == ExcludedFolderReason.ProtectedFolder);
    }

    public Operation GetOperation([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord)
    {
      return new SetStatusToErroredOperation(this._filesSyncDatabase, this._logger, TransferError.ProtectedFolderConflict, this._pathMapper, this._nodeService) { CloudNode = cloudNode, LastSyncNode = lastSyncNode, FileRecord = fileSyncRecord };
    }
  }
}
