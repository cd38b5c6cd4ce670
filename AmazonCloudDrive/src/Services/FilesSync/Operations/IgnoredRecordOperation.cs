/*
 * Marks a record as ignored by sync without any transfer. InternalRun does nothing, Persist saves
 * the record with Ignored status, and Complete updates the stored status to Ignored with no error
 * or retry reason. Both add the NotSelected cloud-status flag, Persist unconditionally and
 * Complete only when selective sync does not select the record.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class IgnoredRecordOperation : Operation
    {
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly ISelectiveSyncService _selectiveSyncService;

        public IgnoredRecordOperation([NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ILogger logger,
            [NotNull] ISelectiveSyncService selectiveSyncService) : base(filesSyncDatabase, logger)
        {
            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            if (selectiveSyncService == null)
            {
                throw new ArgumentNullException("selectiveSyncService", "[NullGuard] selectiveSyncService is null.");
            }

            // Holds the same database the base receives; Complete uses this field while Persist
            // uses the base property.
            this._filesSyncDatabase = filesSyncDatabase;
            _selectiveSyncService = selectiveSyncService;
        }

        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }

        public override bool Persist()
        {
            // Reported and actual status are both set, so readers of either see Ignored, and the
            // change time is stamped with the current time.
            FileRecord.ReportedStatus = SyncStatus.Ignored;
            FileRecord.Status = SyncStatus.Ignored;
            FileRecord.StatusChanged = DateTimeOffset.Now;
            // Bitwise OR keeps every existing CloudStatus flag and only adds NotSelected.
            FileRecord.CloudStatus = CloudStatus.NotSelected | FileRecord.CloudStatus;

            var saved = FilesSyncDatabase.SaveFile(FileRecord, CloudNode);

            return saved;
        }

        protected override bool Suspend(Exception exc)
        {
            // Any exception suspends the operation; none is treated as fatal.
            return true;
        }

        public override bool Complete(bool isResolved, [NotNull] out OperationStatus operationStatus)
        {
            operationStatus = OperationStatus.Completed;

            // Without a record there is nothing to update, so the operation still reports
            // Completed.
            if (FileRecord == null)
            {
                return true;
            }

            bool isFileSelected = _selectiveSyncService.IsRecordSelected(this.FileRecord);
            if (!isFileSelected)
            {
                FileRecord.CloudStatus = CloudStatus.NotSelected | FileRecord.CloudStatus;
            }

            var completed = _filesSyncDatabase.UpdateStatus(
                FileRecord, SyncStatus.Ignored, DateTimeOffset.Now, TransferError.None, RetryReason.None);
            operationStatus = completed ? OperationStatus.Completed : OperationStatus.Failed;
            return completed;
        }
    }
}
