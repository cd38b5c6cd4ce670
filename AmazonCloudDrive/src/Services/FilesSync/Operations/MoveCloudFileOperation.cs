using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Moves the cloud node under the cloud folder of the item's new local parent, and renames it
    /// too when it was renamed on the way.
    /// </summary>
    public class MoveCloudFileOperation : CloudOperation
    {
        private readonly IFilesSyncStorageService _storageService;

        public MoveCloudFileOperation([NotNull] IFilesSyncStorageService storageService,
            [NotNull] IFilesSyncDatabase syncDatabase,
            [NotNull] ILogger logger,
            [NotNull] IFileScannerService fileScanner) : base(syncDatabase, logger, fileScanner)
        {
            _storageService = storageService ?? throw new ArgumentNullException(nameof(storageService));
        }

        public override Task<bool> CanRun([NotNull] ISyncContext context, CancellationToken contextCancellationToken)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));

            // The new parent folder must be in the cloud first.
            if (FilesSyncDatabase.GetNodeIdByLocalPath(FileRecord.LocalParentPath) == null)
            {
                App.AddHealthMetric(HealthMetrics.SyncEngine.ParentPathNotSynced, 1, FileRecord.LocalParentPath);
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        protected override async Task<bool> InternalRun([NotNull] ISyncContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var toNodeId = FilesSyncDatabase.GetNodeIdByLocalPath(FileRecord.LocalParentPath)
                           ?? throw new ParentPathNotSyncedException(FileRecord.LocalParentPath);
            // The parent it was synced under is the one it leaves.
            var fromNodeId = (LastSyncNode ?? CloudNode).Parents?.FirstOrDefault();

            Log.Debug("moving {node} from {from} to {to}", CloudNode, fromNodeId, toNodeId);
            CloudNode = await _storageService.MoveNode(fromNodeId, toNodeId, CloudNode.NodeId, CloudDriveConflictResolution.None).ConfigureAwait(false);

            var name = FileRecord.LocalName.GetCloudName();
            if (CloudNode.Name != name)
            {
                CloudNode = await _storageService.RenameNode(CloudNode, name, CloudDriveConflictResolution.None).ConfigureAwait(false);
            }

            return true;
        }
    }
}
