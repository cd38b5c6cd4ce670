/*
 * Base rule contract that builds an operation from a cloud node, the last synced node and the
 * local sync record.
 */
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules
{
    public interface IRule
    {
        Operation GetOperation(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord);
    }
}
