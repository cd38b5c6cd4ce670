using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// Matches when there is nothing to do on the cloud side: no cloud node, or one just as it was
  /// when last synced (same status, name, parents and content). It passes no operation to the base.
  /// </summary>
  public class CloudNoChangeRule : CloudRule
  {
    public CloudNoChangeRule() : base(null)
    {
    }

    public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (cloudNode == null)
      {
        return Task.FromResult(true);
      }

      // Never synced: whatever the node is, it is new to this side.
      if (lastSyncNode == null)
      {
        return Task.FromResult(false);
      }

      var unchanged = cloudNode.Status == lastSyncNode.Status
                      && cloudNode.Name == lastSyncNode.Name
                      && (cloudNode.Parents ?? Enumerable.Empty<string>()).OrderBy(p => p).SequenceEqual((lastSyncNode.Parents ?? Enumerable.Empty<string>()).OrderBy(p => p))
                      && cloudNode.ContentProperties?.MD5 == lastSyncNode.ContentProperties?.MD5
                      && cloudNode.ContentProperties?.Version == lastSyncNode.ContentProperties?.Version;

      return Task.FromResult(unchanged);
    }
  }
}
