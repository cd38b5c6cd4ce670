/*
 * Uploads a local file that has no cloud node yet. The UploadOperation base calls UploadFile with
 * a HashStream over the file, and this class passes that stream with the record to the storage
 * service's UploadFile, handing the returned Node back to the base. Unlike
 * UpdateCloudFileOperation, it passes no CloudNode and declares itself an Upload transfer.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Uploads a local file that has no cloud node yet into the cloud folder of its local parent.
    /// </summary>
    public class UploadFileOperation : UploadOperation
    {
        private readonly IFilesSyncStorageService _storageService;

        public UploadFileOperation([NotNull] IFilesSyncStorageService storageService,
            [NotNull] IFilesSyncDatabase syncDatabase,
            [NotNull] ILogger logger,
            [NotNull] IFileScannerService fileScanner,
            [NotNull] IFastHashService fastHashService,
            [NotNull] IAppSettings appSettings,
            [NotNull] INodeService nodeService,
            [NotNull] IFileSystem fileSystem)
            : base(syncDatabase, logger, fileScanner, fastHashService, appSettings, nodeService, fileSystem)
        {
            // Stored for UploadFile; all of this operation's network work goes through this
            // service.
            _storageService = storageService;
        }

        /// <summary>
        /// Explicitly typed as an Upload; UpdateCloudFileOperation keeps whatever type its base
        /// gives.
        /// </summary>
        public override SyncTransferType TransferType => SyncTransferType.Upload;

        protected override Task<Node> UploadFile([NotNull] FileInfo fileInfo,
            [NotNull] HashStream hashStream,
            CancellationToken cancellationToken)
        {
            return _storageService.UploadFile(FileRecord, hashStream, cancellationToken);
        }
    }
}
