using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// A local rule: a synced folder renamed in place on disk (same parent, a name other than the
  /// last synced one) is renamed in the cloud.
  /// </summary>
  public class RenameCloudFolderRule : RenameCloudNodeRuleBase
  {
    public RenameCloudFolderRule(LateBound<RenameCloudFolderOperation> op, IFileSystem fileSystem, IFilesSyncDatabase filesSyncDatabase) : base(op, fileSystem, filesSyncDatabase, TargetType.Folder, "FOLDER")
    {
    }
  }
}
