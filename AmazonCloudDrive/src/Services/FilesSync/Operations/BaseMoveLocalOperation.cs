using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Shared flow for following a cloud move or rename locally: the local item goes to the path
    /// the cloud node now maps to, and the record (with the records under a folder) takes that path.
    /// </summary>
    public abstract class BaseMoveLocalOperation : LocalOperation
    {
        private readonly ISyncPathMapper _pathMapper;

        protected BaseMoveLocalOperation([NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ILogger logger,
            [NotNull] ICloudDriveScannerService cloudScanner,
            [NotNull] ISyncPathMapper pathMapper,
            [NotNull] IFileSystem fileSystem) : base(filesSyncDatabase, logger, cloudScanner)
        {
            _pathMapper = pathMapper ?? throw new ArgumentNullException(nameof(pathMapper));
            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        protected IFileSystem FileSystem { get; }

        public override SyncTransferType TransferType => SyncTransferType.NonBlocking;

        /// <summary>
        /// Moves or renames the item; true when it stands at toPath afterwards.
        /// </summary>
        protected abstract bool HandleMove(string fromPath, string toPath);

        protected override async Task<bool> InternalRun([NotNull] ISyncContext context, CancellationToken cancellationToken)
        {
            var fromPath = FileRecord.LocalPath;
            var toPath = await _pathMapper.GetLocalPath(CloudNode).ConfigureAwait(false);

            if (fromPath == toPath)
            {
                return true;
            }

            // The target taken by another item is left for the collision rules.
            if (!FileSystem.Exists(fromPath) || FileSystem.Exists(toPath))
            {
                return false;
            }

            if (!HandleMove(fromPath, toPath))
            {
                return false;
            }

            FileRecord.LocalPath = toPath;
            if (FileRecord.TargetType == TargetType.Folder)
            {
                FilesSyncDatabase.UpdateSubFolderPathsForMovedParent(fromPath, toPath);
            }

            return true;
        }
    }
}
