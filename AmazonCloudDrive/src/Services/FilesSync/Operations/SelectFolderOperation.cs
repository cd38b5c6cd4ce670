using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Takes a local folder back into sync: the exclusion of its path is dropped and the record
    /// waits for the next pass, which then syncs the folder like any other.
    /// </summary>
    public class SelectFolderOperation : SetStatusToWaitingOperation
    {
        private readonly ISelectiveSyncService _selectiveSyncService;

        public SelectFolderOperation([NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ILogger logger,
            [NotNull] ISelectiveSyncService selectiveSyncService) : base(filesSyncDatabase, logger)
        {
            _selectiveSyncService = selectiveSyncService ?? throw new ArgumentNullException(nameof(selectiveSyncService));
        }

        public override bool Persist()
        {
            return Select().GetAwaiter().GetResult() && base.Persist();
        }

        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            return Select();
        }

        private async Task<bool> Select()
        {
            var excludedFolder = FilesSyncDatabase.GetExcludedFolderByPath(FileRecord.LocalPath);
            if (excludedFolder == null)
            {
                return true;
            }

            // Through the selective sync service when the folder's node is known, so its answers
            // are refreshed too.
            if (excludedFolder.NodeId != null)
            {
                var node = new Node { NodeId = excludedFolder.NodeId, Name = excludedFolder.Name };
                return await _selectiveSyncService.UpdateNode(node, true).ConfigureAwait(false);
            }

            return FilesSyncDatabase.DeleteRecord(excludedFolder);
        }
    }
}
