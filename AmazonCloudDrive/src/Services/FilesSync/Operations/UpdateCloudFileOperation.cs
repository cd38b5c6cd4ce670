/*
 * Sends a changed local file up as a new version of its linked cloud node. The UploadOperation
 * base does the shared upload work and calls the overridden UploadFile with a HashStream over the
 * file. This class hands that stream, the record and the current CloudNode to the storage
 * service's UpdateFile, and the Node it returns goes back to the base.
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
    /// Uploads the local file as a new version of the cloud node it is linked to.
    /// </summary>
    public class UpdateCloudFileOperation : UploadOperation
    {
        private readonly IFilesSyncStorageService _storageService;

        public UpdateCloudFileOperation([NotNull] IFilesSyncStorageService storageService,
            [NotNull] IFilesSyncDatabase syncDatabase,
            [NotNull] ILogger logger,
            [NotNull] IFileScannerService fileScanner,
            [NotNull] IFastHashService fastHashService,
            [NotNull] IAppSettings appSettings,
            [NotNull] INodeService nodeService,
            [NotNull] IFileSystem fileSystem)
            : base(syncDatabase, logger, fileScanner, fastHashService, appSettings, nodeService, fileSystem)
        {
            // Stored for UploadFile; every upload of this operation goes through this service.
            _storageService = storageService;
        }

        protected override Task<Node> UploadFile([NotNull] FileInfo fileInfo,
            [NotNull] HashStream hashStream,
            CancellationToken cancellationToken)
        {
            // fileInfo is unused here because the data comes from hashStream. CloudNode tells the
            // storage service which existing node receives the new version.
            return _storageService.UpdateFile(FileRecord, hashStream, CloudNode, cancellationToken);
        }
    }
}
