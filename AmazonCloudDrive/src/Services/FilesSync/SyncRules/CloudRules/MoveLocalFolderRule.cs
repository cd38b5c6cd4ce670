using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// Matches a synced folder moved into another folder in the cloud since the last sync, whose local copy is
  /// still at its old path and whose new local path is free: the local copy follows.
  /// </summary>
  public class MoveLocalFolderRule : LocalCopyFollowsCloudRuleBase
  {
    public MoveLocalFolderRule(LateBound<MoveLocalFolderOperation> op, ISyncPathMapper pathMapper, IFileSystem fileSystem) : base(op, pathMapper, fileSystem, NodeKind.Folder, false)
    {
    }
  }
}
