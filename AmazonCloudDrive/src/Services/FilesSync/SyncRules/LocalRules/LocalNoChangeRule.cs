/*
 * Matches when there is no local path to work with. It also matches when the local file is
 * missing, the cloud node is AVAILABLE or PENDING, and the record has never been synced. The base
 * LocalRule is given no operation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    public class LocalNoChangeRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;

        public LocalNoChangeRule(IFileSystem fileSystem) : base(null)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public override Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // A null record and a record with a null LocalPath are treated alike and match at
            // once.
            var noLocalPath = fileSyncRecord == null || fileSyncRecord.LocalPath == null;

            if(noLocalPath)
            {
                return Task.FromResult(true);
            }

            var localExists = _fileSystem.Exists(fileSyncRecord.LocalPath);

            if(localExists)
            {
                return Task.FromResult(false);
            }

            // Example: a PENDING node with LastSynced null matches, but the same node with a
            // LastSynced value does not, and neither does a null node.
            var availableOrPending = cloudNode != null && (cloudNode.Status == "AVAILABLE" || cloudNode.Status == "PENDING");

            return Task.FromResult(availableOrPending && !fileSyncRecord.LastSynced.HasValue);
        }
    }
}
