/*
 * Matches any sync record when the event comes from the file system watcher and reports a delete.
 * The MissingFileScanOperation handle goes to the base LocalRule.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{

    public class DeleteEventFromFileSystemWatcherRule : LocalRule
    {
        public DeleteEventFromFileSystemWatcherRule(LateBound<MissingFileScanOperation> op) : base(op)
        {
            _ = op ?? throw new ArgumentNullException(nameof(op));
        }


        public override Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // Without a record this returns false, whatever the event is.
            if(fileSyncRecord == null)
            {
                return Task.FromResult(false);
            }

            // HasFlag allows other source flags alongside FileSystemWatcher, but the change type
            // must be exactly Delete.
            return Task.FromResult(syncEvent.EventSource.HasFlag(EventSource.FileSystemWatcher) && syncEvent.ChangeType == ChangeType.Delete);
        }
    }

}
