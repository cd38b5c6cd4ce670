/*
 * Holds a snapshot of one sync record as an event, exposing the same plain properties through the
 * record, transfer-record, sync-record and event interfaces. Status is stored as a SyncStatus. The
 * two TransferStatus views are computed on each read from Status together with Retries, so
 * changing Retries alone can change what transfer-side readers see.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.Services.FilesSync.Events
{
    public class SyncStatusEvent : ISyncEvent, ITransferEvent, ITransferRecord, IRecord, ISyncRecord
    {
        #region Implementation of IRecord

        public long Id { get; set; }

        public string Path { get; set; }

        public long Size { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public DateTimeOffset StatusChanged { get; set; }

        public DateTimeOffset SortDate { get; set; }

        public SyncStatus Status { get; set; }

        /// <summary>
        /// Recomputed on every read and never cached, so it follows the current Status and Retries.
        /// </summary>
        TransferStatus IRecord.Status => SyncStatusExtensions.ToTransferStatus(this.Status, this.Retries);

        #endregion

        #region Implementation of ITransferRecord

        public TransferError ErrorCode { get; set; }

        #endregion

        #region Implementation of ISyncRecord

        public TargetType TargetType { get; set; }

        public SyncTransferType TransferType { get; set; }

        public string FriendlyName { get; set; }

        public int Retries { get; set; }

        public DateTimeOffset? NextRetry { get; set; }

        public RetryReason RetryReason { get; set; }

        public string ScheduleId { get; set; }

        public string NodeId { get; set; }

        public string ParentId { get; set; }

        #endregion

        #region Implementation of ITransferEvent

        TransferStatus ITransferEvent.Status
        {
            get => SyncStatusExtensions.ToTransferStatus(this.Status, this.Retries);
            // The write converts from the status alone, but the read also uses Retries, so a round
            // trip depends on how the two conversions agree.
            set => this.Status = SyncStatusExtensions.ToSyncStatus(value);
        }

        #endregion
    }
}
