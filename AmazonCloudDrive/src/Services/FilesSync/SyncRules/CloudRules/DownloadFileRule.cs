using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// Matches an available, selected cloud file never synced to this side and absent from its local
  /// path: it is downloaded. A file synced before and gone locally is a local delete, left to the
  /// local rules.
  /// </summary>
  public class DownloadFileRule : NewCloudNodeRuleBase
  {
    public DownloadFileRule(LateBound<DownloadFileOperation> op, ISelectiveSyncService selectiveSyncService, ISyncPathMapper pathMapper, IFileSystem fileSystem) : base(op, selectiveSyncService, pathMapper, fileSystem, NodeKind.File)
    {
    }
  }
}
