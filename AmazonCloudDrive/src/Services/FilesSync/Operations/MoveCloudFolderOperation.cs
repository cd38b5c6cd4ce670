using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Moves the cloud folder, then moves the records under the folder's old local path to the new
    /// one, so its children are not taken for local deletes.
    /// </summary>
    public class MoveCloudFolderOperation : MoveCloudFileOperation
    {
        private readonly ISyncPathMapper _pathMapper;

        public MoveCloudFolderOperation([NotNull] IFilesSyncStorageService storageService,
            [NotNull] IFilesSyncDatabase syncDatabase,
            [NotNull] ILogger logger,
            [NotNull] IFileScannerService fileScanner,
            [NotNull] ISyncPathMapper pathMapper) : base(storageService, syncDatabase, logger, fileScanner)
        {
            _pathMapper = pathMapper;
        }

        protected override async Task<bool> InternalRun([NotNull] ISyncContext context, CancellationToken cancellationToken)
        {
            // Read before the move, while the node still maps to the old place.
            var oldPath = await _pathMapper.GetLocalPath(CloudNode).ConfigureAwait(false);

            var success = await base.InternalRun(context, cancellationToken).ConfigureAwait(false);

            return success && FilesSyncDatabase.UpdateSubFolderPathsForMovedParent(oldPath, FileRecord.LocalPath);
        }
    }
}
