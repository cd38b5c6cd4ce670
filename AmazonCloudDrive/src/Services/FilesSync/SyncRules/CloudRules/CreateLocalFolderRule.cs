using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// Matches an available, selected cloud folder never synced to this side and absent from its local
  /// path: it is created on disk. A folder synced before and gone locally is a local delete, left to the
  /// local rules.
  /// </summary>
  public class CreateLocalFolderRule : NewCloudNodeRuleBase
  {
    public CreateLocalFolderRule(LateBound<CreateLocalFolderOperation> op, ISelectiveSyncService selectiveSyncService, ISyncPathMapper pathMapper, IFileSystem fileSystem) : base(op, selectiveSyncService, pathMapper, fileSystem, NodeKind.Folder)
    {
    }
  }
}
