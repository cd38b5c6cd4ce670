/*
 * Uploads a local file to the cloud, with subclasses supplying the transfer through UploadFile.
 * CanRun checks that the file exists and that its parent folder is synced and not deleted in the
 * cloud. InternalRun may wait a random delay, opens an upload stream wrapped in a metrics stream,
 * uploads, then stores the node id and size along with the CRC32 and MD5 the stream computed.
 * FileHash is a lazily computed CRC32 of the local file, and Suspend saves resumable uploads so
 * they can be finished later.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.FilesSync.Operations;

public abstract class UploadOperation : CloudOperation
{
    /// <summary>
    /// A single instance is shared by every upload operation and used only to pick the upload
    /// delay.
    /// </summary>
    private static readonly Random _r = new();
    private readonly Lazy<string> _crcHash;
    private readonly IAppSettings _appSettings;
    private readonly INodeService _nodeService;
    private readonly IFileSystem _fileSystem;

    protected UploadOperation(
        [NotNull] IFilesSyncDatabase syncDatabase,
        [NotNull] ILogger logger,
        [NotNull] IFileScannerService fileScanner,
        IFastHashService fastHashService,
        [NotNull] IAppSettings appSettings,
        [NotNull] INodeService nodeService,
        [NotNull] IFileSystem fileSystem)
        : base(syncDatabase, logger, fileScanner)
    {
        _appSettings = appSettings;
        _nodeService = nodeService;
        _fileSystem = fileSystem;

        // Computed at most once, on the first read of FileHash, from FileRecord.LocalPath as it is
        // at that moment and with the operation's internal cancellation token.
        _crcHash = new Lazy<string>(() => fastHashService.Compute(FileRecord.LocalPath, GetInternalCancellationToken()));
    }

    public override FileHashType FileHashType => FileHashType.CRC32;

    public override string FileHash => _crcHash.Value;

    /// <summary>
    /// Each timestamp is set in its own try, so a failure reading the creation time still lets the
    /// modified time be set; failures are only logged.
    /// </summary>
    protected void SetCloudClientProperties(FileSystemInfo fileInfo)
    {
        try
        {
            // On Mac FileSystemInfo.CreationTimeUtc is time of inode creation, not time at which the file was created.
            // In general the FileSystemInfo.CreationTimeUtc in .Net core is undefined on Mac.
            // On Mac FileSystemInfo.CreationTimeUtc and FileSystemInfo.LastWriteTimeUtc can throw IOException's (dependent on OS ver).
            // Example exception:
            // -----------------].Caught exception: Time of last status change: Input/output error.
            // Noticing these in Debug/Release (SB trace) even with Debugger attached.
            CloudNode.ClientProperties.DateCreated = fileInfo.CreationTimeUtc;
        }
        catch (Exception e)
        {
            Log.Information(e, "failed to write creation time to {node}", CloudNode);
        }

        try
        {
            CloudNode.ClientProperties.DateUpdated = fileInfo.LastWriteTimeUtc;
        }
        catch (Exception e)
        {
            Log.Information(e, "failed to write modified time to {node}", CloudNode);
        }
    }

    protected override async Task<bool> InternalRun([NotNull] ISyncContext context, CancellationToken cancellationToken)
    {
        var localPath = FileRecord.LocalPath;

        var fileInfo = new FileInfo(localPath);
        // A missing file fails the run without any upload.
        if (!fileInfo.Exists)
        {
            return false;
        }

        cancellationToken.ThrowIfCancellationRequested();

        if (_appSettings.UploadDelayInSeconds > 0)
        {
            // Random.Next excludes its upper bound, so with UploadDelayInSeconds of 5 the wait is
            // 5 to 9 whole seconds; cancellation during the wait throws.
            await Task.Delay(TimeSpan.FromSeconds(_r.Next(_appSettings.UploadDelayInSeconds, _appSettings.UploadDelayInSeconds * 2)), cancellationToken).ConfigureAwait(false);
        }

        // Checked again because cancellation may have arrived during the delay.
        cancellationToken.ThrowIfCancellationRequested();

        using var stream = _fileSystem.UploadStream(fileInfo.FullName);
        {
            using var hashStream =
                new MonitorSyncUploadMetricsStream(stream, localPath);

            try
            {
                CloudNode = await UploadFile(fileInfo, hashStream, cancellationToken).ConfigureAwait(false);

                // NodeId and Size change only after UploadFile returns without throwing.
                FileRecord.NodeId = CloudNode.NodeId;
                FileRecord.Size = fileInfo.Length;

                return true;
            }
            finally
            {
                // Runs even when UploadFile throws, copying whichever hashes the stream exposes; a
                // null hash leaves the earlier stored value.
                if (hashStream.Crc32Hash is not null)
                {
                    FileRecord.Crc = hashStream.Crc32Hash.ToHexString();
                }

                if (hashStream.Md5Hash is not null)
                {
                    FileRecord.Md5 = hashStream.Md5Hash.ToHexString();
                }
            }
        }
    }

    public override async Task<bool> CanRun([NotNull] ISyncContext context, CancellationToken contextCancellationToken)
    {
        if (!_fileSystem.Exists(FileRecord.LocalPath))
        {
            return false;
        }

        var parentNodeId = FilesSyncDatabase.GetNodeIdByLocalPath(FileRecord.LocalParentPath);
        if (parentNodeId is null)
        {
            // A parent path with no node id marks the record Errored, keeping its StatusChanged
            // time, and skips the upload.
            FilesSyncDatabase.UpdateStatus(FileRecord, SyncStatus.Errored, FileRecord.StatusChanged, TransferError.None, RetryReason.None);
            App.AddHealthMetric(HealthMetricsWindowed.SyncEngine.ParentPathNotSynced, 1, FileRecord.LocalParentPath, level: LogEventLevel.Information);
            return false;
        }

        try
        {
            // A deleted or missing parent node also skips the upload but does not change the
            // record's status.
            var parentCloudNode = await _nodeService.GetNode(parentNodeId, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);

            var parentIsDeleted = await _nodeService.IsNodeDeleted(parentCloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            if (parentIsDeleted)
            {
                Log.Debug($"skipping upload for {FileRecord.LocalPath} since parent node: {parentNodeId} is deleted");
                return false;
            }
        }
        catch (NodeNotFoundException)
        {
            return false;
        }

        return true;
    }

    protected override bool Suspend(Exception exc)
    {
        // A resumable upload takes its node from the exception and saves id, size, status and
        // error code, returning whether the save worked; any other exception goes to the base
        // handling.
        if (exc is ResumableFileNeedsCompletionException exception)
        {
            // we're going to persist it in suspend, so we set that up
            CloudNode = exception.Node;
            FileRecord.NodeId = CloudNode.NodeId;
            var fileInfo = new FileInfo(FileRecord.LocalPath);
            FileRecord.Size = fileInfo.Length;
            FileRecord.Status = exc.ToSyncStatus();
            FileRecord.ErrorCode = exc.ToTransferError();
            return FilesSyncDatabase.SaveFile(FileRecord);
        }
        else
        {
            return base.Suspend(exc);
        }
    }

    /// <summary>
    /// The CRC32 and MD5 recorded afterward come from hashStream, so content read through it is
    /// what gets hashed.
    /// </summary>
    protected abstract Task<Node> UploadFile(FileInfo fileInfo, HashStream hashStream, CancellationToken cancellationToken);
}
