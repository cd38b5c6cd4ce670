using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// Matches a synced file renamed in the same folder in the cloud since the last sync, whose local copy is
  /// still at its old path and whose new local path is free: the local copy follows.
  /// </summary>
  public class RenameLocalFileRule : LocalCopyFollowsCloudRuleBase
  {
    public RenameLocalFileRule(LateBound<RenameLocalFileOperation> op, ISyncPathMapper pathMapper, IFileSystem fileSystem) : base(op, pathMapper, fileSystem, NodeKind.File, true)
    {
    }
  }
}
