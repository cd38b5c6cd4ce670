/*
 * The record changes only in Complete: InternalRun touches neither the disk nor the cloud and
 * always succeeds, while Complete clears the record's link to its node and its sync state, then
 * saves it, turning a failed save into FailedForUnknownReason.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Unlinks the record from a cloud node that was purged without the customer asking: the local
    /// item stays and is treated as never synced, so it is uploaded again.
    /// </summary>
    public class DelinkRecordOperation : Operation
    {
        public DelinkRecordOperation([NotNull] IFilesSyncDatabase filesSyncDatabase, [NotNull] ILogger logger)
            : base(filesSyncDatabase, logger)
        {
            if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
        }

        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }

        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            // With no record there is nothing to unlink, so the operation counts as completed.
            if (FileRecord == null)
            {
                operationStatus = OperationStatus.Completed;
                return true;
            }

            // Clearing the node and last-synced time, with Unsynced and Waiting, makes the next
            // pass treat the item as new.
            FileRecord.NodeId = null;
            FileRecord.LastSynced = null;
            FileRecord.CloudStatus = CloudStatus.Unsynced;
            FileRecord.Status = SyncStatus.Waiting;
            FileRecord.StatusChanged = DateTimeOffset.Now;

            var success = FilesSyncDatabase.SaveFile(FileRecord, null);
            operationStatus = success ? OperationStatus.Completed : OperationStatus.FailedForUnknownReason;
            return success;
        }
    }
}
