using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// The folder was trashed in the cloud while its local copy still holds unsynced items: the
    /// folder is created again in the cloud (a new node) so those items can be uploaded into it.
    /// </summary>
    public class RecreateCloudFolderOperation : CreateCloudFolderOperation
    {
        public RecreateCloudFolderOperation([NotNull] IFilesSyncDatabase syncDatabase,
            [NotNull] ILogger logger,
            [NotNull] IFolderScannerService folderScanner,
            [NotNull] IFileScannerService fileScanner,
            [NotNull] IFilesSyncStorageService storageService,
            [NotNull] IFileSystem fileSystem,
            [NotNull] INodeService nodeService)
            : base(syncDatabase, logger, folderScanner, fileScanner, storageService, fileSystem, nodeService)
        {
        }

        protected override Task<bool> InternalRun([NotNull] ISyncContext context, CancellationToken cancellationToken)
        {
            // The link to the trashed node is dropped before the new folder is created.
            FileRecord.NodeId = null;
            return base.InternalRun(context, cancellationToken);
        }
    }
}
