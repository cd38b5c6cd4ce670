/*
 * Removes the local copy of a synced file, leaving the actual removal step to subclasses through
 * HandleFile. InternalRun can first refetch CloudNode from the network, then returns success early
 * when there is no local path or the file is already gone. Otherwise it calls HandleFile and
 * publishes a deleted event only when the file is off disk and the cloud node reports deleted.
 * Complete then drops the sync database record and asks the cloud scanner to rescan each parent of
 * the node.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Events;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations;

public abstract class BaseDeleteLocalFileOperation : LocalOperation
{
    private readonly IFilesSyncDatabase _filesSyncDatabase;
    private readonly ICloudDriveScannerService _cloudScanner;
    private readonly IEventService _eventService;
    private readonly INodeService _nodeService;

    protected BaseDeleteLocalFileOperation(
        [NotNull] IFilesSyncDatabase filesSyncDatabase,
        [NotNull] ILogger logger,
        [NotNull] ICloudDriveScannerService cloudScanner,
        [NotNull] IFileSystem fileSystem,
        [NotNull] IEventService eventService,
        [NotNull] INodeService nodeService)
        : base(filesSyncDatabase, logger, cloudScanner)
    {
        _filesSyncDatabase = filesSyncDatabase;
        FileSystem = fileSystem;
        _cloudScanner = cloudScanner;

        _eventService = eventService;
        _nodeService = nodeService;
    }

    protected IFileSystem FileSystem { get; }

    /// <summary>
    /// When true, InternalRun replaces CloudNode with a fresh network copy fetched by its id before
    /// anything else, so the later deletion check sees current cloud state.
    /// </summary>
    public bool ReloadCloudNode { get; set; }

    public override SyncTransferType TransferType => SyncTransferType.Delete;

    protected override async Task<bool> InternalRun([NotNull] ISyncContext context, CancellationToken cancellationToken)
    {
        if (ReloadCloudNode)
        {
            CloudNode = await _nodeService.GetNode(CloudNode.NodeId, NodeSource.Network).ConfigureAwait(false);
        }

        // A record with no local path, or whose file no longer exists, counts as success with
        // nothing removed and no event published.
        if (FileRecord.LocalPath == null)
        {
            return true;
        }

        if (!FileSystem.Exists(FileRecord.LocalPath))
        {
            return true;
        }

        var success = HandleFile(FileRecord.LocalPath);

        // All three conditions must hold; the node service call is skipped by short-circuit when
        // HandleFile failed or the path still exists.
        if (success && !FileSystem.Exists(FileRecord.LocalPath) && await _nodeService.IsNodeDeleted(CloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false))
        {
            Log.Debug("Publishing SyncLocalFileDeletedEvent for file path {0}", FileRecord.LocalPath);
            _eventService.Publish(new SyncLocalFileDeletedEvent(1));
        }

        return success;
    }

    /// <summary>
    /// Removes the file at path; a false result becomes InternalRun's result and suppresses the
    /// deleted event.
    /// </summary>
    protected abstract bool HandleFile(string path);

    public override bool Complete(bool isResolved, out OperationStatus operationStatus)
    {
        var success = _filesSyncDatabase.DeleteFile(FileRecord, false, false);

        // Parents are rescanned only after the database record was removed; a failed delete yields
        // UnknownError and no scans.
        if (success)
        {
            // scan parents since we didn't need an instruction to sync these
            foreach (var parent in CloudNode.Parents)
            {
                _cloudScanner.ScanNode(parent);
            }
        }

        operationStatus = success ? OperationStatus.Completed : OperationStatus.UnknownError;
        return success;
    }
}
