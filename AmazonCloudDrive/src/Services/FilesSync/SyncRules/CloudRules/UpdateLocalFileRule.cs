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
  /// Matches a synced file whose content changed in the cloud (another MD5 than when last synced
  /// and than the record's) while its local copy is on disk: the new content is downloaded over it.
  /// </summary>
  public class UpdateLocalFileRule : CloudRule
  {
    private readonly IFileSystem _fileSystem;

    public UpdateLocalFileRule(LateBound<UpdateLocalFileOperation> op, IFileSystem fileSystem) : base(op)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
    }

    public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (cloudNode?.Kind != NodeKind.File || cloudNode.Status != NodeStatus.Available || lastSyncNode == null || fileSyncRecord?.LocalPath == null)
      {
        return Task.FromResult(false);
      }

      var md5 = cloudNode.ContentProperties?.MD5;
      var contentChanged = md5 != null && md5 != lastSyncNode.ContentProperties?.MD5 && !string.Equals(md5, fileSyncRecord.Md5, StringComparison.OrdinalIgnoreCase);

      return Task.FromResult(contentChanged && _fileSystem.Exists(fileSyncRecord.LocalPath));
    }
  }
}
