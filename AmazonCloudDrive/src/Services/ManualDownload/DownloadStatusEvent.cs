/*
 * Plain data for a download's progress. It copies a transfer record's fields and adds the target,
 * the retry schedule and the cloud node ids. As an ITransferEvent it can be published on
 * ITransferEventService. No member has logic, and every value is set by the code that builds the
 * event, so a field nobody assigns keeps its default.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Services.ManualDownload
{
    /// <summary>
    /// Carries a snapshot of a download's transfer record plus retry and node details for status
    /// listeners.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DownloadStatusEvent : ITransferEvent
    {
        #region TransferRecord

        public long Id { get; set; }
        public string Path { get; set; }
        public TransferStatus Status { get; set; }
        public long Size { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
        public DateTimeOffset StatusChanged { get; set; }
        public TransferError ErrorCode { get; set; }
        public DateTimeOffset AddedDate { get; set; }
        public DateTimeOffset SortDate { get; set; }

        #endregion

        public TargetType TargetType { get; set; }
        public string FriendlyName { get; set; }
        public int Retries { get; set; }
        public DateTimeOffset? NextRetry { get; set; }
        public RetryReason RetryReason { get; set; }
        public string ScheduleId { get; set; }
        public string NodeId { get; set; }
        public string ParentId { get; set; }
    }
}
