/*
 * Contract that turns a cloud node, its last synced state, the local sync record and the
 * triggering event into the operation to run, and that checks whether an operation is resolved.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncResolver
{
    public interface IResolver
    {
        Task<Operation> GetOperation(Node cloudNode, Node lastSyncNode, FilesSyncRecord filesSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken);
        bool IsResolved(Operation operation);
    }
}
