using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// The shared match of the file and folder rules of this name: TargetType and node kind pick the side.
  /// </summary>
  public abstract class RenameCloudNodeRuleBase : SyncedLocalNodeRuleBase
  {
    protected RenameCloudNodeRuleBase(LateBound<Operation> op, IFileSystem fileSystem, IFilesSyncDatabase filesSyncDatabase, TargetType targetType, string kind) : base(op, fileSystem, filesSyncDatabase, targetType, kind)
    {
    }

    protected override bool Changed(string parentNodeId, Node lastSyncNode, FilesSyncRecord fileSyncRecord)
    {
      var sameParent = lastSyncNode.Parents?.Contains(parentNodeId) == true;

      return sameParent && fileSyncRecord.LocalName.GetCloudName() != lastSyncNode.Name;
    }
  }
}
