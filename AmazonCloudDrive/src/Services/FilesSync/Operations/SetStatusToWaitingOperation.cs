/*
 * Requeues an item without transferring anything. InternalRun succeeds at once, and Complete asks
 * the database to set the record Waiting as of now, so a later pass's query for waiting records
 * can pick it up again. Subclasses such as SelectFolderOperation make their own change before this
 * reset.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Puts the record back to Waiting so a later pass handles it again; subclasses change the
    /// record in InternalRun first.
    /// </summary>
    public class SetStatusToWaitingOperation : Operation
    {
        public SetStatusToWaitingOperation([NotNull] IFilesSyncDatabase filesSyncDatabase, [NotNull] ILogger logger)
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
            // isResolved is ignored, so the record goes back to Waiting either way. A failed write
            // becomes FailedForUnknownReason.
            var success = FilesSyncDatabase.SetWaiting(FileRecord, DateTimeOffset.Now);
            operationStatus = success ? OperationStatus.Completed : OperationStatus.FailedForUnknownReason;
            return success;
        }
    }
}
