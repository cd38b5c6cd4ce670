/*
 * Decides whether a sync record should be removed and builds a DeleteRecordOperation for it. The
 * class implements ILocalRule and ICloudRule directly instead of deriving from a base rule, so it
 * builds its own operation in GetOperation. IsMatch first asks IsParentErrored, which looks at the
 * cloud node's orphan state, its mapped local path and the database status of its parents. Failing
 * that, IsMatch requires an Errored record and decides by the event source. A record outside the
 * sync folder matches at once and adds to a health metric.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    public class DeleteErroredRecordRule : ILocalRule, ICloudRule
    {
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly ILogger _logger;
        private readonly IFileSystem _fileSystem;
        private readonly INodeService _nodeService;
        private readonly ISyncPathMapper _syncPathMapper;
        private readonly IAppSyncFolder _syncFolder;

        public DeleteErroredRecordRule(IFilesSyncDatabase filesSyncDatabase, ILogger logger, IFileSystem fileSystem, 
            INodeService nodeService, ISyncPathMapper syncPathMapper, IAppSyncFolder syncFolder)
        {
            _ = filesSyncDatabase ?? throw new ArgumentNullException(nameof(filesSyncDatabase));
            _ = logger ?? throw new ArgumentNullException(nameof(logger));
            _ = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _ = nodeService ?? throw new ArgumentNullException(nameof(nodeService));
            _ = syncPathMapper ?? throw new ArgumentNullException(nameof(syncPathMapper));
            _ = syncFolder ?? throw new ArgumentNullException(nameof(syncFolder));

            _filesSyncDatabase = filesSyncDatabase;
            _logger = logger;
            _fileSystem = fileSystem;
            _nodeService = nodeService;
            _syncPathMapper = syncPathMapper;
            _syncFolder = syncFolder;
        }

        /// <summary>
        /// With no record a DoNothingOperation is returned; otherwise the three inputs are set on a
        /// new DeleteRecordOperation.
        /// </summary>
        public Operation GetOperation(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord)
        {
            if(fileSyncRecord == null)
            {
                return new DoNothingOperation(_filesSyncDatabase, _logger);
            }

            var op = new DeleteRecordOperation(_filesSyncDatabase, _logger)
            {
                CloudNode = cloudNode,
                LastSyncNode = lastSyncNode,
                FileRecord = fileSyncRecord
            };

            return op;
        }

        /// <summary>
        /// Returns true for an orphan node. It also returns true for a node whose mapped local path
        /// is missing while any parent node ID has an Errored record in the database. A null node,
        /// or one whose local path exists, returns false.
        /// </summary>
        private async Task<bool> IsParentErrored(Node cloudNode)
        {
            if(cloudNode == null)
            {
                return false;
            }

            var isOrphan = await _nodeService.IsOrphanNode(cloudNode).ConfigureAwait(false);

            if(isOrphan)
            {
                return true;
            }

            // The orphan check runs first, so a node is mapped to a local path only when it is not
            // an orphan.
            var localPath = await _syncPathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);

            var localExists = _fileSystem.Exists(localPath);

            if(localExists)
            {
                return false;
            }

            var parents = cloudNode.Parents;
            // The node's Parents IDs are looked up in the database for records with Errored
            // status.
            var anyParentErrored = _filesSyncDatabase.AnyRecordsHaveStatusByNodeIds(SyncStatus.Errored, parents.ToArray());

            return anyParentErrored;
        }

        public async Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // This runs before the record null check, so a match can happen with no sync record;
            // GetOperation then returns a DoNothingOperation.
            if(await IsParentErrored(cloudNode).ConfigureAwait(false))
            {
                return true;
            }

            if(fileSyncRecord == null)
            {
                return false;
            }

            if(fileSyncRecord.Status != SyncStatus.Errored)
            {
                return false;
            }

            var hasLocalPath = !string.IsNullOrEmpty(fileSyncRecord.LocalPath);

            // A record whose local path lies outside the sync folder matches whatever the event
            // source; a null or empty path skips this test.
            if(hasLocalPath && !PathEx.IsPathChildOf(fileSyncRecord.LocalPath, _syncFolder.Path))
            {
                App.AddHealthMetric(HealthMetrics.SyncEngine.RecordOutsideSyncFolder, 1, level: Serilog.Events.LogEventLevel.Information);

                return true;
            }

            var noCloudNode = cloudNode == null;

            // IsNodeDeleted is called only when a cloud node exists, with
            // NodeSource.NetworkIfNotInDatabase as the lookup source.
            var deleted = noCloudNode == false && await _nodeService.IsNodeDeleted(cloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);

            var localExists = hasLocalPath && _fileSystem.Exists(fileSyncRecord.LocalPath);

            // Flags are tested in the order CloudDrive, FileSystem, Database, so an event with
            // several flags is judged by the first one present. A cloud event matches only when
            // the local file is gone and the node is deleted. A file system event matches when the
            // local file is gone and there is no cloud node.
            if(syncEvent.EventSource.HasFlag(EventSource.CloudDrive))
            {
                return !localExists && deleted;
            }
            else if(syncEvent.EventSource.HasFlag(EventSource.FileSystem))
            {
                return !localExists && noCloudNode;
            }
            else if(syncEvent.EventSource.HasFlag(EventSource.Database))
            {
                // Database events ignore local and cloud state and match only records whose
                // TransferType is Delete.
                return fileSyncRecord.TransferType == SyncTransferType.Delete;
            }

            // An event with none of the three flags never matches.
            return false;
        }
    }

}
