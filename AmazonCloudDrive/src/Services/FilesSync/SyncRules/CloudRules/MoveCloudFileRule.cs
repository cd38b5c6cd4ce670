using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// A local rule: a synced file that now lies under another local folder than the one it was
  /// synced in is moved to that folder's cloud node.
  /// </summary>
  public class MoveCloudFileRule : MoveCloudNodeRuleBase
  {
    public MoveCloudFileRule(LateBound<MoveCloudFileOperation> op, IFileSystem fileSystem, IFilesSyncDatabase filesSyncDatabase) : base(op, fileSystem, filesSyncDatabase, TargetType.File, "FILE")
    {
    }
  }
}
