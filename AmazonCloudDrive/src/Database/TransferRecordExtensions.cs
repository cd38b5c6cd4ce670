/*
 * Builds a transfer event of the caller's chosen type by copying each listed property of a
 * transfer record into it.
 */
using Amazon.CloudDrive.Services.Events;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Database;

public static class TransferRecordExtensions
{
    /// <summary>
    /// A snapshot of the record as a transfer event, so listeners need not load the record.
    /// </summary>
    public static T ToEvent<T>([NotNull] this ITransferRecord record) where T : ITransferEvent, new()
    {
        // The new() constraint lets any event type be built here, and the event holds the values
        // read now, so later assignments to the record do not change it.
        return new T
        {
            Id = record.Id,
            Path = record.Path,
            Size = record.Size,
            CreatedDate = record.CreatedDate,
            ModifiedDate = record.ModifiedDate,
            StatusChanged = record.StatusChanged,
            Status = record.Status,
            ErrorCode = record.ErrorCode,
            TargetType = record.TargetType,
            Retries = record.Retries,
            NextRetry = record.NextRetry,
            RetryReason = record.RetryReason,
            SortDate = record.SortDate,
            FriendlyName = record.FriendlyName,
            ScheduleId = record.ScheduleId,
            NodeId = record.NodeId,
            ParentId = record.ParentId,
        };
    }
}
