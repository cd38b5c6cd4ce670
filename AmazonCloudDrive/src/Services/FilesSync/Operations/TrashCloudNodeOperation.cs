/*
 * Moves a cloud node to the cloud trash and announces how many items were trashed. Folder
 * deletions are counted in metrics first, split by whether the local path has children excluded
 * from sync. After TrashNode, the node is checked for deletion, and an event is published carrying
 * either a folder's descendant count or 1 for a file. A NotFound or Conflict response from the
 * service is logged and ignored, so the run still returns true and Complete goes on to remove the
 * sync database record.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FilesSync.Events;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations;

public class TrashCloudNodeOperation : CloudOperation
{
    private readonly IFilesSyncDatabase _filesSyncDatabase;
    private readonly IEventService _eventService;
    private readonly INodeService _nodeService;
    private readonly IFilesSyncStorageService _storageService;

    public TrashCloudNodeOperation(
        [NotNull] IFilesSyncStorageService storageService,
        [NotNull] IFilesSyncDatabase filesSyncDatabase,
        [NotNull] ILogger logger,
        [NotNull] IFileScannerService fileScanner,
        [NotNull] IEventService eventService,
        [NotNull] INodeService nodeService)
        : base(filesSyncDatabase, logger, fileScanner)
    {
        _storageService = storageService ?? throw new ArgumentNullException(nameof(storageService));
        _filesSyncDatabase = filesSyncDatabase ?? throw new ArgumentNullException(nameof(filesSyncDatabase));
        _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
        _nodeService = nodeService ?? throw new ArgumentNullException(nameof(nodeService));
    }

    public override SyncTransferType TransferType => SyncTransferType.Delete;

    protected override async Task<bool> InternalRun([NotNull] ISyncContext context, CancellationToken cancellationToken)
    {
        try
        {
            // Metrics are added before the trash call, so they are counted even when that call
            // throws; excluded children also raise a health metric.
            if (CloudNode.Kind == "FOLDER")
            {
                if (_filesSyncDatabase.PathHasExcludedChildren(FileRecord.LocalPath))
                {
                    App.AddBusinessMetric(BusinessMetrics.SyncDeletedFolder, 1, "WithUnselectedChildren");
                    App.AddHealthMetric(HealthMetrics.SyncEngine.DeletingCloudFolderWithUnselectedChildren, 1);
                }
                else
                {
                    App.AddBusinessMetric(BusinessMetrics.SyncDeletedFolder, 1, "WithoutUnselectedChildren");
                }
            }

            // CloudNode is replaced by the node TrashNode returns, and the deletion check and Kind
            // tests below use that returned node.
            CloudNode = await _storageService.TrashNode(CloudNode).ConfigureAwait(false);
            var isDeleted = await _nodeService.IsNodeDeleted(CloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            if (isDeleted)
            {
                if (CloudNode.Kind == "FOLDER")
                {
                    // The folder event carries the descendant count from the sync database, so a
                    // folder with 12 tracked descendants publishes 12; a file publishes 1 and any
                    // other kind publishes nothing.
                    var descendantCount = FilesSyncDatabase.GetDescendantNodeIdCount(CloudNode.NodeId);
                    Log.Debug($"Publishing SyncCloudNodeTrashedEvent for {descendantCount} files under folder path {FileRecord.LocalPath}");
                    _eventService.Publish(new SyncCloudNodeTrashedEvent(descendantCount));
                }
                else if (CloudNode.Kind == "FILE")
                {
                    Log.Debug("Publishing SyncCloudNodeTrashedEvent for file path {0}", FileRecord.LocalPath);
                    _eventService.Publish(new SyncCloudNodeTrashedEvent(1));
                }
            }
        }
        catch (AmazonHttpResponseException exception) when (exception.StatusCode is HttpStatusCode.NotFound or HttpStatusCode.Conflict)
        {
            // Only NotFound and Conflict are swallowed; any other status propagates out of
            // InternalRun.
            Log.Debug("TrashNode failed due to status {0}. Ignoring.", exception.StatusCode);
        }

        return true;
    }

    public override bool Complete(bool isResolved, out OperationStatus operationStatus)
    {
        // Unlike the local delete operations, this passes true as the second argument.
        var success = _filesSyncDatabase.DeleteFile(FileRecord, true, false);
        operationStatus = success ? OperationStatus.Completed : OperationStatus.UnknownError;
        return success;
    }
}
