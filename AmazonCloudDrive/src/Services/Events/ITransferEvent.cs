/*
 * Mutable transfer event extending ITransferRecord with path, size, timestamps, status, error,
 * target type, retry count, reason and nullable next retry time, sort date, friendly name, and
 * schedule, node and parent ids. Every property has a setter, so any holder can change an event in
 * place.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;

namespace Amazon.CloudDrive.Services.Events;

public interface ITransferEvent : ITransferRecord
{
    long Id { get; set; }
    string Path { get; set; }
    long Size { get; set; }
    DateTimeOffset CreatedDate { get; set; }
    DateTimeOffset ModifiedDate { get; set; }
    DateTimeOffset StatusChanged { get; set; }
    TransferStatus Status { get; set; }
    TransferError ErrorCode { get; set; }
    TargetType TargetType { get; set; }
    int Retries { get; set; }
    DateTimeOffset? NextRetry { get; set; }
    RetryReason RetryReason { get; set; }
    DateTimeOffset SortDate { get; set; }
    string FriendlyName { get; set; }
    string ScheduleId { get; set; }
    string NodeId { get; set; }
    string ParentId { get; set; }

}
