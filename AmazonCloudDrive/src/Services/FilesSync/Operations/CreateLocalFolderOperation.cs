/*
 * Makes sure a local folder exists for the operation's cloud folder node, then records that link
 * in the file record. The path is the record's own local path when it has one, otherwise the path
 * the mapper gives for the node. A folder already there is kept as it is.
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
    /// Creates the local folder for a cloud folder, at the path its node maps to; once synced, the
    /// records under it become eligible for their own operations.
    /// </summary>
    public class CreateLocalFolderOperation : LocalOperation
    {
        private readonly ISyncPathMapper _pathMapper;
        private readonly IFileSystem _fileSystem;

        public CreateLocalFolderOperation([NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ILogger logger,
            [NotNull] ICloudDriveScannerService cloudScanner,
            [NotNull] ISyncPathMapper pathMapper,
            [NotNull] IFileSystem fileSystem) : base(filesSyncDatabase, logger, cloudScanner)
        {
            _pathMapper = pathMapper ?? throw new ArgumentNullException(nameof(pathMapper));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public override SyncTransferType TransferType => SyncTransferType.Folder;

        protected override async Task<bool> InternalRun([NotNull] ISyncContext context, CancellationToken cancellationToken)
        {
            // The ?? makes a path already stored on the record win over the mapper, so the mapper
            // is asked only when the record has no local path yet.
            var localPath = FileRecord.LocalPath ?? await _pathMapper.GetLocalPath(CloudNode).ConfigureAwait(false);

            // When something already exists at the path, nothing is created, but the record is
            // still filled in below, so running this again only rewrites the same values.
            if (!_fileSystem.Exists(localPath))
            {
                Log.Debug("creating local folder {local_path}", localPath);
                Directory.CreateDirectory(localPath);
            }

            // These fields are set only after the folder is in place; Directory.CreateDirectory
            // throws when it cannot create the folder, so a failed create never reaches them.
            FileRecord.LocalPath = localPath;
            FileRecord.NodeId = CloudNode.NodeId;
            FileRecord.TargetType = TargetType.Folder;
            return true;
        }
    }
}
