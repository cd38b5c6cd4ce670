/*
 * Rule that adds to IRule's GetOperation an async, cancellable test of whether it matches a cloud
 * node, last synced node, sync record and event.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules
{
    public interface IOperationRule : IRule
    {
        Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken);
    }
}
