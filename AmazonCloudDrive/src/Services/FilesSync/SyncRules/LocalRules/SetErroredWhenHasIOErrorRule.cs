/*
 * Acts as both a local and a cloud rule that marks an item errored when the file system reports an
 * I/O error on its local path. IsMatch resolves that path, from the cloud node for cloud events or
 * from the record otherwise, and stores the error it finds in _error. GetOperation then builds a
 * SetStatusToErroredOperation carrying that stored value, so it relies on a preceding IsMatch call
 * on the same instance.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    public class SetErroredWhenHasIOErrorRule : ILocalRule, ICloudRule
    {
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly ILogger _logger;
        private readonly ISyncPathMapper _syncPathMapper;
        private readonly IFileSystem _fileSystem;
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly INodeService _nodeService;
        /// <summary>
        /// Written by each IsMatch call that reaches the I/O check and read by GetOperation; the
        /// two calls must be paired on one instance with no other IsMatch between them.
        /// </summary>
        private TransferError _error;

        public SetErroredWhenHasIOErrorRule(IFilesSyncDatabase filesSyncDatabase, ILogger logger, ISyncPathMapper syncPathMapper, IFileSystem fileSystem,
            ISelectiveSyncService selectiveSyncService, INodeService nodeService)
        {
            _filesSyncDatabase = filesSyncDatabase;
            _logger = logger;
            _syncPathMapper = syncPathMapper;
            _fileSystem = fileSystem;
            _selectiveSyncService = selectiveSyncService;
            _nodeService = nodeService;
        }

        public Operation GetOperation([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord)
        {
            return new SetStatusToErroredOperation(_filesSyncDatabase, _logger, _error, _syncPathMapper, _nodeService)
            {
                CloudNode = cloudNode,
                LastSyncNode = lastSyncNode,
                FileRecord = fileSyncRecord
            };
        }

        public async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            string path = null;
            // Cloud events map the node to its local path; a null node or one the node service
            // reports as deleted ends the check with false.
            if (syncEvent.EventSource.HasFlag(EventSource.CloudDrive))
            {
                if (cloudNode == null)
                {
                    //node delete event
                    return false;
                }

                bool isDeleted = await _nodeService.IsNodeDeleted(cloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
                if (isDeleted)
                {
                    return false;
                }

                path = await _syncPathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);
            }
            else
            {
                if (fileSyncRecord == null)
                {
                    return false;
                }

                if (fileSyncRecord.LocalPath == null)
                {
                    return false;
                }

                // Non-cloud events use the path stored on the record, which must be present.
                path = fileSyncRecord.LocalPath;
            }

            // _error is filled here even when the method returns false below. Not-found errors for
            // file, folder or drive are excluded so that absence alone never marks an item
            // errored.
            bool errored = _fileSystem.HasIOError(path, out _error);
            if (_error == TransferError.FileNotFound || _error == TransferError.FolderNotFound || _error == TransferError.DriveNotFound)
            {
                return false;
            }

            // A null node skips the selection check; for example a local event with no cloud node
            // and an I/O error matches, while a node outside selective sync does not.
            return (cloudNode == null || (await _selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false))) && errored;
        }
    }
}
