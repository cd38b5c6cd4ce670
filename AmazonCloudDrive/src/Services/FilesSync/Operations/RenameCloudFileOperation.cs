using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Gives the cloud node the name the item now has on disk, after a rename in the sync folder.
    /// </summary>
    public class RenameCloudFileOperation : CloudOperation
    {
        private readonly IFilesSyncStorageService _storageService;

        public RenameCloudFileOperation([NotNull] IFilesSyncStorageService storageService,
            [NotNull] IFilesSyncDatabase syncDatabase,
            [NotNull] ILogger logger,
            [NotNull] IFileScannerService fileScanner) : base(syncDatabase, logger, fileScanner)
        {
            _storageService = storageService ?? throw new ArgumentNullException(nameof(storageService));
        }

        protected override async Task<bool> InternalRun([NotNull] ISyncContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var name = FileRecord.LocalName.GetCloudName();
            Log.Debug("renaming {node} to {name}", CloudNode, name);

            // The renamed node replaces CloudNode, so the record is saved with the new name.
            CloudNode = await _storageService.RenameNode(CloudNode, name, CloudDriveConflictResolution.None).ConfigureAwait(false);
            return true;
        }
    }
}
