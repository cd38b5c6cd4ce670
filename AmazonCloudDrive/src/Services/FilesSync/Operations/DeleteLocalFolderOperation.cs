/*
 * Removes a folder from the local disk, either permanently or by moving it to the trash, and then
 * clears its sync record. The two public operations differ only in HandleFile. The shared base
 * counts what is underneath, runs the removal, and publishes a deleted-files event when the
 * removal succeeded and the cloud node reports deleted. In Complete it deletes the record and asks
 * for a cloud rescan of every parent of the node.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class DeleteLocalFolderOperation : BaseDeleteLocalFolderOperation
    {
        public DeleteLocalFolderOperation([NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ILogger logger,
            [NotNull] ICloudDriveScannerService cloudScanner,
            [NotNull] IFileSystem fileSystem,
            [NotNull] IEventService eventService,
            [NotNull] INodeService nodeService) : base(filesSyncDatabase, logger, cloudScanner, fileSystem,
            eventService, nodeService)
        {
            // These checks run only after the base constructor has already stored the arguments,
            // since C# executes the base call first.
            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            if (cloudScanner == null)
            {
                throw new ArgumentNullException("cloudScanner", "[NullGuard] cloudScanner is null.");
            }

            if (fileSystem == null)
            {
                throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            }

            if (eventService == null)
            {
                throw new ArgumentNullException("eventService", "[NullGuard] eventService is null.");
            }

            if (nodeService == null)
            {
                throw new ArgumentNullException("nodeService", "[NullGuard] nodeService is null.");
            }
        }

        protected override bool HandleFile(string path)
        {
            // Returns the file system's success flag, which InternalRun uses both as its result
            // and as the first condition for publishing the event.
            return FileSystem.Delete(path);
        }
    }

    public class MoveLocalFolderToTrashOperation : BaseDeleteLocalFolderOperation
    {
        public MoveLocalFolderToTrashOperation([NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ILogger logger,
            [NotNull] ICloudDriveScannerService cloudScanner,
            [NotNull] IFileSystem fileSystem,
            [NotNull] IEventService eventService,
            [NotNull] INodeService nodeService) : base(filesSyncDatabase, logger, cloudScanner, fileSystem,
            eventService, nodeService)
        {
            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            if (cloudScanner == null)
            {
                throw new ArgumentNullException("cloudScanner", "[NullGuard] cloudScanner is null.");
            }

            if (fileSystem == null)
            {
                throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            }

            if (eventService == null)
            {
                throw new ArgumentNullException("eventService", "[NullGuard] eventService is null.");
            }

            if (nodeService == null)
            {
                throw new ArgumentNullException("nodeService", "[NullGuard] nodeService is null.");
            }
        }

        protected override bool HandleFile(string path)
        {
            // Same contract as the permanent delete, but the folder goes to the trash.
            return FileSystem.MoveToTrash(path);
        }
    }

    /// <summary>
    /// Subclasses supply only HandleFile, and the base fixes the order: count, remove, verify,
    /// publish, then record cleanup in Complete.
    /// </summary>
    public abstract class BaseDeleteLocalFolderOperation : LocalOperation
    {
        private readonly ICloudDriveScannerService _cloudScanner;
        private readonly IEventService _eventService;
        private readonly INodeService _nodeService;

        protected abstract bool HandleFile(string path);

        /// <summary>
        /// Unlike the public subclasses, this constructor does no null checks of its own.
        /// </summary>
        protected BaseDeleteLocalFolderOperation([NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ILogger logger,
            [NotNull] ICloudDriveScannerService cloudScanner,
            [NotNull] IFileSystem fileSystem,
            [NotNull] IEventService eventService,
            [NotNull] INodeService nodeService) : base(filesSyncDatabase, logger, cloudScanner)
        {
            FileSystem = fileSystem;
            _cloudScanner = cloudScanner;
            _eventService = eventService;
            _nodeService = nodeService;
        }

        /// <summary>
        /// Exposed so HandleFile acts on the same file system that the base checks for existence.
        /// </summary>
        protected IFileSystem FileSystem { get; }

        public override SyncTransferType TransferType => SyncTransferType.Delete;

        protected override async Task<bool> InternalRun([NotNull] ISyncContext context,
            CancellationToken cancellationToken)
        {
            // A folder already missing from disk counts as success; no count is taken and no event
            // is published.
            if (!this.FileSystem.Exists(this.FileRecord.LocalPath))
            {
                return true;
            }

            // The count must be taken before the folder is removed, since nothing is left to count
            // afterwards. Files and subfolders are both included.
            int fileCount = FileSystem.Count(FileRecord.LocalPath, SearchOption.AllDirectories, files: true,
                folders: true);

            bool success = this.HandleFile(this.FileRecord.LocalPath);

            // Three conditions must hold, checked in order: the handler reported success, the path
            // is really gone, and the cloud node is deleted. The node service is queried only when
            // the first two pass, so a failed local removal never costs a lookup.
            if (success == true && this.FileSystem.Exists(this.FileRecord.LocalPath) == false &&
                await _nodeService.IsNodeDeleted(CloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false))
            {
                Log.Debug(
                    $"Publishing SyncLocalFileDeletedEvent for {fileCount} files under folder path {FileRecord.LocalPath}");
                _eventService.Publish(
                    new SyncLocalFileDeletedEvent(
                        fileCount)); //by passing the count of local files under the folder we are deleting
            }

            // The result reflects only the local removal; whether the event was published does not
            // change it.
            return success;
        }

        public override bool Complete(bool isResolved, [NotNull] out OperationStatus operationStatus)
        {
            // The record is deleted from the sync database whatever isResolved says.
            bool completed = this.FilesSyncDatabase.DeleteFile(this.FileRecord, true, false);

            // Parent rescans happen only after the record is deleted and only when a cloud node is
            // attached; a node with two parents yields two ScanNode calls.
            if (completed && this.CloudNode != null)
            {
                foreach (string parentId in CloudNode.Parents)
                {
                    _cloudScanner.ScanNode(parentId);
                }
            }

            operationStatus = completed ? OperationStatus.Completed : OperationStatus.Failed;
            return completed;
        }
    }
}
