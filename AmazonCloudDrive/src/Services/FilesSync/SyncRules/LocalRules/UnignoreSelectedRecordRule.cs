using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    /// <summary>
    /// Ignored records belong to places left out of the sync folder; once such a place is selected
    /// again, its records go back to waiting and are synced like any other.
    /// </summary>
    public class UnignoreSelectedRecordRule : LocalRule
    {
        private readonly ISelectiveSyncService _selectiveSyncService;

        public UnignoreSelectedRecordRule([NotNull] LateBound<SetStatusToWaitingOperation> op, ISelectiveSyncService selectiveSyncService) : base(op)
        {
            _ = op ?? throw new ArgumentNullException(nameof(op));
            _selectiveSyncService = selectiveSyncService ?? throw new ArgumentNullException(nameof(selectiveSyncService));
        }

        public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (fileSyncRecord?.Status != SyncStatus.Ignored)
            {
                return false;
            }

            if (!_selectiveSyncService.IsRecordSelected(fileSyncRecord))
            {
                return false;
            }

            // With a cloud node, its folder must be selected as well.
            return cloudNode == null || await _selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false);
        }
    }
}
