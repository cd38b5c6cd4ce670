/*
 * Downloads a cloud file's content to its local path, then fills the file record from the cloud
 * node. The content is streamed into a uniquely named file in the system temp folder and then
 * moved onto the target path. A finally block removes that working file whether the run succeeds,
 * fails or throws. The run uses a download slot from the sync context, and it reports the node's
 * MD5 as its hash.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Downloads the cloud file to the local path its node maps to: the content goes to a working
    /// file first and is moved into place once complete, so a broken download leaves nothing
    /// behind. A file already at that path is not overwritten.
    /// </summary>
    public class DownloadFileOperation : LocalOperation
    {
        private readonly ICloudDriveService _cloudDriveService;
        private readonly ISyncPathMapper _pathMapper;

        public DownloadFileOperation([NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ILogger logger,
            [NotNull] ICloudDriveScannerService cloudScanner,
            [NotNull] ICloudDriveService cloudDriveService,
            [NotNull] ISyncPathMapper pathMapper,
            [NotNull] IFileSystem fileSystem) : base(filesSyncDatabase, logger, cloudScanner)
        {
            _cloudDriveService = cloudDriveService ?? throw new ArgumentNullException(nameof(cloudDriveService));
            _pathMapper = pathMapper ?? throw new ArgumentNullException(nameof(pathMapper));
            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        protected IFileSystem FileSystem { get; }

        /// <summary>
        /// Whether a local file at the target path is replaced (an update of a synced file).
        /// </summary>
        protected virtual bool Overwrite => false;

        public override SyncTransferType TransferType => SyncTransferType.Download;

        public override FileHashType FileHashType => FileHashType.MD5;

        /// <summary>
        /// This is null whenever CloudNode or its ContentProperties is null.
        /// </summary>
        public override string FileHash => CloudNode?.ContentProperties?.MD5;

        public override bool TryGetSlot(ISyncContext context, out IDisposable slot)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));

            // A download may start only when the context hands out a download slot; the slot comes
            // back to the caller through the out parameter.
            return context.TryGetDownloadSlot(out slot);
        }

        protected override async Task<bool> InternalRun([NotNull] ISyncContext context, CancellationToken cancellationToken)
        {
            var localPath = FileRecord.LocalPath ?? await _pathMapper.GetLocalPath(CloudNode).ConfigureAwait(false);

            // Without Overwrite, an existing file is never replaced, and the run fails before any
            // content is requested.
            if (!Overwrite && FileSystem.Exists(localPath))
            {
                Log.Information("not downloading {node} over the existing {path}", CloudNode.NodeId, localPath);
                return false;
            }

            // The GUID in "N" form (32 hex digits, no dashes) gives each run its own working file.
            var workingPath = Path.Combine(Path.GetTempPath(), "clouddrive-sync-" + Guid.NewGuid().ToString("N"));
            try
            {
                var response = await _cloudDriveService.DownloadFile(CloudNode.NodeId, cancellationToken: cancellationToken).ConfigureAwait(false);
                // A failed status or a missing body fails the run; the finally block still runs.
                if (!response.IsSuccessStatusCode || response.Data == null)
                {
                    return false;
                }

                // The using blocks close both streams before the move, so the working file is
                // complete and no longer open when it is moved.
                using (var content = response.Data)
                using (var output = FileSystem.DownloadStream(workingPath))
                {
                    // The copy uses an 81920-byte buffer and honours cancellation while it runs.
                    await content.CopyToAsync(output, 81920, cancellationToken).ConfigureAwait(false);
                }

                // This check is made again after the copy, so a cancel that arrives once the
                // content is written still stops the file from being moved into place.
                cancellationToken.ThrowIfCancellationRequested();

                // With Overwrite, the old file is deleted only after the new content has
                // downloaded in full, so a failed download leaves the old copy alone.
                if (Overwrite && FileSystem.Exists(localPath))
                {
                    FileSystem.Delete(localPath);
                }

                // If the move fails, the run fails, and the finally block deletes the working
                // file.
                if (!FileSystem.Move(workingPath, localPath))
                {
                    return false;
                }
            }
            finally
            {
                // After a successful move nothing is left at workingPath, so this only cleans up
                // after failures.
                if (File.Exists(workingPath))
                {
                    File.Delete(workingPath);
                }
            }

            FileRecord.LocalPath = localPath;
            FileRecord.NodeId = CloudNode.NodeId;
            FileRecord.TargetType = TargetType.File;
            FileRecord.Md5 = CloudNode.ContentProperties?.MD5;
            // Size falls back to 0 when the node has no content properties.
            FileRecord.Size = CloudNode.ContentProperties?.Size ?? 0;
            return true;
        }
    }
}
