/*
 * Defines the fields that transfer and backup records share: identity, owning schedule and node,
 * size, path, three timestamps, and their status, error code, target type and retry reason.
 */
using System;

namespace Amazon.CloudDrive.Database;

public interface IRecord
{
    long Id { get; }

    string? ParentId { get; }

    long Size { get; }

    string? ScheduleId { get; }

    string? NodeId { get; }

    string FriendlyName { get; }

    string Path { get; }

    DateTimeOffset ModifiedDate { get; }

    DateTimeOffset StatusChanged { get; }

    DateTimeOffset SortDate { get; }

    TransferStatus        Status      { get; }
    TransferError         ErrorCode   { get; }
    Services.TargetType   TargetType  { get; }
    RetryReason           RetryReason { get; }
}
