/*
 * Creates a cloud folder for a local folder record and then asks for a scan of its contents.
 * CanRun gates the work on the parent already having a cloud node that exists and is not deleted.
 * InternalRun creates the folder through the storage service and copies the new node id onto the
 * record. Complete queues a change-finding folder scan once the base reports Completed. The
 * constructor throws ArgumentNullException naming any missing dependency.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class CreateCloudFolderOperation : CloudOperation
    {
        private readonly IFolderScannerService _folderScanner;
        private readonly IFilesSyncStorageService _storageService;
        private readonly IFileSystem _fileSystem;
        private readonly INodeService _nodeService;

        public CreateCloudFolderOperation([NotNull] IFilesSyncDatabase syncDatabase,
            [NotNull] ILogger logger,
            [NotNull] IFolderScannerService folderScanner,
            [NotNull] IFileScannerService fileScanner,
            [NotNull] IFilesSyncStorageService storageService,
            [NotNull] IFileSystem fileSystem,
            [NotNull] INodeService nodeService) : base(syncDatabase, logger, fileScanner)
        {
            if (syncDatabase == null)
            {
                throw new ArgumentNullException("syncDatabase", "[NullGuard] syncDatabase is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            if (folderScanner == null)
            {
                throw new ArgumentNullException("folderScanner", "[NullGuard] folderScanner is null.");
            }

            if (fileScanner == null)
            {
                throw new ArgumentNullException("fileScanner", "[NullGuard] fileScanner is null.");
            }

            if (storageService == null)
            {
                throw new ArgumentNullException("storageService", "[NullGuard] storageService is null.");
            }

            if (fileSystem == null)
            {
                throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            }

            if (nodeService == null)
            {
                throw new ArgumentNullException("nodeService", "[NullGuard] nodeService is null.");
            }

            _folderScanner = folderScanner;
            _storageService = storageService;
            _fileSystem = fileSystem;
            _nodeService = nodeService;
        }

        public override SyncTransferType TransferType => SyncTransferType.Folder;

        public override async Task<bool> CanRun(
            [NotNull] ISyncContext context,
            CancellationToken contextCancellationToken)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context", "[NullGuard] context is null.");
            }

            // The parent is looked up by the record's local parent path in the sync database; a
            // null id means the parent has no cloud node yet.
            var parentId = FilesSyncDatabase.GetNodeIdByLocalPath(FileRecord.LocalParentPath);

            if (parentId == null)
            {
                // Records the unsynced parent as a health metric and declines to run.
                App.AddHealthMetric(HealthMetrics.SyncEngine.ParentPathNotSynced, 1, FileRecord.LocalParentPath);
                return false;
            }

            try
            {
                // Reads the parent node from the database, going to the network only when it is
                // absent there.
                var node = await _nodeService.GetNode(
                                        nodeId: parentId, source: NodeSource.NetworkIfNotInDatabase)
                                    .ConfigureAwait(false);

                // A parent that exists but is deleted in the cloud also blocks folder creation.
                if (await _nodeService.IsNodeDeleted(node, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false))
                {
                    Log.Debug($"skipping upload for {FileRecord.LocalPath} since parent node: {parentId} is deleted");
                    return false;
                }
            }
            catch (NodeNotFoundException)
            {
                // A parent found neither in the database nor over the network is declined like an
                // unsynced parent, but without the health metric.
                return false;
            }

            return true;
        }

        protected override async Task<bool> InternalRun([NotNull] ISyncContext context,
            CancellationToken cancellationToken)
        {
            // Returns false without calling the storage service when the local folder is no longer
            // on disk.
            if (!_fileSystem.Exists(FileRecord.LocalPath))
            {
                return false;
            }

            Log.Debug("creating folder {local_path}", FileRecord.LocalPath);

            // CloudNode is set here so Complete and later steps can read it, and its id is copied
            // onto FileRecord so the two agree.
            CloudNode = await _storageService.CreateFolder(FileRecord).ConfigureAwait(false);
            FileRecord.NodeId = CloudNode.NodeId;
            return true;
        }

        public override bool Complete(bool isResolved, [NotNull] out OperationStatus operationStatus)
        {
            // The base call fills operationStatus; its return value is not used, and this method's
            // result comes from the status instead.
            base.Complete(isResolved, out operationStatus);

            // Only a completed creation triggers a scan. ScanSubFolders is false and ScanChildren
            // keeps its default of false, so neither depth flag is on for this request.
            if (operationStatus == OperationStatus.Completed)
            {
                // scan files in folder
                _folderScanner.RequestScan(new FolderScanRequest(FileRecord.LocalPath)
                {
                    FindChanges = true,
                    ScanSubFolders = false
                });
            }

            return operationStatus == OperationStatus.Completed;
        }
    }
}
