using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// A local rule: a folder on disk in a place taken out of the sync folder that the delete rule
  /// left there is kept on disk and ignored, not uploaded.
  /// </summary>
  public class IgnoreLocalUnselectedFolderRule : IgnoreLocalUnselectedRuleBase
  {
    public IgnoreLocalUnselectedFolderRule(LateBound<IgnoredRecordOperation> op, ISelectiveSyncService selectiveSyncService, IFileSystem fileSystem) : base(op, selectiveSyncService, fileSystem, TargetType.Folder)
    {
    }
  }
}
