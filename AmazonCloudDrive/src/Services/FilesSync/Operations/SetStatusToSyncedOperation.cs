using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Transfers nothing and marks the record Synced (e.g. a file that is not to be uploaded), so
    /// the resolver counts it as resolved and it is not picked up again.
    /// </summary>
    public class SetStatusToSyncedOperation : Operation
    {
        public SetStatusToSyncedOperation([NotNull] IFilesSyncDatabase filesSyncDatabase, [NotNull] ILogger logger)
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
            FileRecord.Status = SyncStatus.Synced;
            FileRecord.StatusChanged = DateTimeOffset.Now;
            FileRecord.LastSynced = DateTimeOffset.Now;

            var success = FilesSyncDatabase.SaveFile(FileRecord, CloudNode);
            operationStatus = success ? OperationStatus.Completed : OperationStatus.FailedForUnknownReason;
            return success;
        }
    }
}
