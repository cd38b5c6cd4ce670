/*
 * Records a rule's error on the item instead of transferring it. InternalRun does nothing, and
 * Persist and Complete both write the Errored status through the shared SetErrored, so the status
 * is stored whether the operation is only queued or also run. When the item had no record, one is
 * built from the cloud node. Its display path falls back from the local path to the local path the
 * node maps to.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Marks the item Errored with the error the rule found (a path that collides or holds illegal
    /// characters, an I/O error), so it shows in the error list instead of being transferred. A
    /// cloud node without a record gets one, shown under the local path it would have had.
    /// </summary>
    public class SetStatusToErroredOperation : Operation
    {
        /// <summary>
        /// The error written to the record's ErrorCode on every SetErrored call; it is not checked,
        /// so any value passed in is stored as given.
        /// </summary>
        private readonly TransferError _error;
        private readonly ISyncPathMapper _syncPathMapper;

        public SetStatusToErroredOperation([NotNull] IFilesSyncDatabase filesSyncDatabase, [NotNull] ILogger logger,
            TransferError error, [NotNull] ISyncPathMapper syncPathMapper, [NotNull] INodeService nodeService)
            : base(filesSyncDatabase, logger)
        {
            if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
            _syncPathMapper = syncPathMapper ?? throw new ArgumentNullException(nameof(syncPathMapper));
            _error = error;
        }

        /// <summary>
        /// Reported as Errored before anything runs, matching what SetErrored writes.
        /// </summary>
        public override SyncStatus Status => SyncStatus.Errored;

        /// <summary>
        /// There is no run-time work: the result is always true, and the database write happens in
        /// Persist or Complete.
        /// </summary>
        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }

        public override bool Persist()
        {
            return SetErrored();
        }

        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            var success = SetErrored();
            // isResolved is not consulted. A failed save becomes FailedForUnknownReason, and a
            // successful one becomes Completed.
            operationStatus = success ? OperationStatus.Completed : OperationStatus.FailedForUnknownReason;
            return success;
        }

        private bool SetErrored()
        {
            if (FileRecord == null)
            {
                // A cloud node with no record gets a new record. Only a Kind of exactly FOLDER
                // makes it a folder; with no node at all, NodeId stays null and the target type is
                // File.
                FileRecord = new FilesSyncRecord
                {
                    NodeId = CloudNode?.NodeId,
                    TargetType = CloudNode?.Kind == "FOLDER" ? TargetType.Folder : TargetType.File,
                    Added = DateTimeOffset.Now,
                    Changed = DateTimeOffset.Now
                };
            }

            if (FileRecord.DisplayPath == null)
            {
                // This blocks on the async path mapper. If the record has no local path and there
                // is no cloud node, DisplayPath stays null.
                FileRecord.DisplayPath = FileRecord.LocalPath
                    ?? (CloudNode == null ? null : _syncPathMapper.GetLocalPath(CloudNode).GetAwaiter().GetResult());
            }

            FileRecord.Status = SyncStatus.Errored;
            FileRecord.ErrorCode = _error;
            FileRecord.RetryReason = RetryReason.Error;
            FileRecord.StatusChanged = DateTimeOffset.Now;

            // The record is saved together with CloudNode, which may be null for a purely local
            // item.
            return FilesSyncDatabase.SaveFile(FileRecord, CloudNode);
        }
    }
}
