using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Takes a cloud folder out of the sync selection (an excluded-folder record with the reason
    /// the rule gives), so nothing under it is downloaded.
    /// </summary>
    public class UnselectFolderOperation : Operation
    {
        private readonly ISelectiveSyncService _selectiveSyncService;

        public UnselectFolderOperation([NotNull] IFilesSyncDatabase filesSyncDatabase, [NotNull] ILogger logger,
            [NotNull] ISelectiveSyncService selectiveSyncService) : base(filesSyncDatabase, logger)
        {
            if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            _selectiveSyncService = selectiveSyncService ?? throw new ArgumentNullException(nameof(selectiveSyncService));
        }

        public ExcludedFolderReason Reason { get; set; }

        public override SyncTransferType TransferType => SyncTransferType.NonBlocking;

        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            return _selectiveSyncService.UpdateNode(CloudNode, false, Reason);
        }

        /// <summary>
        /// A folder without a record is unselected at once; there is nothing to queue.
        /// </summary>
        public override bool Persist()
        {
            if (FileRecord == null)
            {
                return _selectiveSyncService.UpdateNode(CloudNode, false, Reason).GetAwaiter().GetResult();
            }

            return base.Persist();
        }
    }
}
