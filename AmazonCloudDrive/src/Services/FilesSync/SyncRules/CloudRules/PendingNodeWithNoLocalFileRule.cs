/*
 * Matches a cloud node in PENDING status that has a sync record with a local path, but no
 * last-synced node and no file at that path. The late-bound DeleteRecordOperation handle given to
 * the constructor goes to the base CloudRule.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public class PendingNodeWithNoLocalFileRule : CloudRule
    {
        private readonly IFileSystem _fileSystem;

        public PendingNodeWithNoLocalFileRule(LateBound<DeleteRecordOperation> op, IFileSystem fileSystem) : base(op)
        {
            _ = op ?? throw new ArgumentNullException(nameof(op));
            _ = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));

            _fileSystem = fileSystem;
        }

        public override Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // A null cloudNode gives a null Status, which is not PENDING, so a missing node falls
            // out here.
            if(cloudNode?.Status != "PENDING")
            {
                return Task.FromResult(false);
            }

            // The rule needs a record and also needs no last-synced node.
            if(fileSyncRecord == null || lastSyncNode != null)
            {
                return Task.FromResult(false);
            }

            // A null LocalPath is rejected before Exists is called, and a path that exists on disk
            // also rejects.
            if(fileSyncRecord.LocalPath == null || _fileSystem.Exists(fileSyncRecord.LocalPath))
            {
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }
    }
}
