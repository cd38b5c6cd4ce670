/*
 * Rewrites a record's stored transfer type to the value in TransferType, which the caller sets
 * before the operation runs; all other behavior comes from SetStatusToWaitingOperation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class FixTransferTypeOperation : SetStatusToWaitingOperation
    {
        public FixTransferTypeOperation([NotNull] IFilesSyncDatabase filesSyncDatabase, [NotNull] ILogger logger)
            : base(filesSyncDatabase, logger)
        {
            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }
        }

        /// <summary>
        /// If never set, it holds the enum's default value, and that value is what gets written.
        /// </summary>
        public SyncTransferType TransferType { get; set; }

        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            this.FilesSyncDatabase.UpdateTransferType(this.FileRecord, TransferType);
            // Always reports success; a failing database update surfaces only if it throws.
            return Task.FromResult(true);
        }
    }
}
