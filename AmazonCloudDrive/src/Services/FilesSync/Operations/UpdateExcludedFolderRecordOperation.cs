/*
 * Keeps an excluded-folder record in step with its cloud folder. UpdateExcludedFolder looks the
 * record up by the cloud node's id and rewrites its name and local path from the node. It runs
 * from Persist, so the record is corrected as soon as the operation is queued, and again from
 * InternalRun. A node with no excluded-folder record leaves nothing to do and counts as success.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Brings the excluded-folder record of an unselected cloud folder up to the folder's current
    /// name and local path after it was renamed or moved in the cloud.
    /// </summary>
    public class UpdateExcludedFolderRecordOperation : Operation
    {
        private readonly ISyncPathMapper _pathMapper;

        public UpdateExcludedFolderRecordOperation([NotNull] IFilesSyncDatabase filesSyncDatabase, [NotNull] ILogger logger,
            [NotNull] ISyncPathMapper pathMapper) : base(filesSyncDatabase, logger)
        {
            if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            _pathMapper = pathMapper ?? throw new ArgumentNullException(nameof(pathMapper));
        }

        /// <summary>
        /// Only database records change here and no file data moves, so the operation does not
        /// count as an upload or download.
        /// </summary>
        public override SyncTransferType TransferType => SyncTransferType.NonBlocking;

        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(UpdateExcludedFolder());
        }

        public override bool Persist()
        {
            // Without a FileRecord there is nothing for the base Persist to store, so success
            // rests on the excluded-folder update alone. A failed update short-circuits and skips
            // base.Persist.
            return UpdateExcludedFolder() && (FileRecord == null || base.Persist());
        }

        private bool UpdateExcludedFolder()
        {
            // CloudNode must be set before either entry point runs, since its NodeId is read
            // unconditionally.
            var excludedFolder = FilesSyncDatabase.GetExcludedFolderByNodeId(CloudNode.NodeId);
            if (excludedFolder == null)
            {
                return true;
            }

            excludedFolder.Name = CloudNode.Name;
            excludedFolder.Path = PathEx.NormalizePathWithTrailingSlash(_pathMapper.GetLocalPath(CloudNode).GetAwaiter().GetResult());
            return FilesSyncDatabase.SaveRecord(excludedFolder);
        }
    }
}
