/*
 * Settable counts and byte totals for each transfer outcome (in progress, queued, failed,
 * completed, canceled, suspended), with read-only remaining and total figures alongside them.
 * Queued bytes also come split into multipart and simple upload parts. Change notification is part
 * of the contract, and Clear has a second form named for not raising events.
 */
using System.ComponentModel;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;

public interface ITransferStats : INotifyPropertyChanging, INotifyPropertyChanged
{
    int InProgressCount { get; set; }

    int QueuedCount { get; set; }

    int FailedCount { get; set; }

    int CompletedCount { get; set; }

    int CanceledCount { get; set; }

    int SuspendedCount { get; set; }

    long InProgressBytes { get; set; }

    long MultipartUploadQueuedBytes { get; set; }

    long SimpleUploadQueuedBytes { get; set; }

    long QueuedBytes { get; set; }

    long FailedBytes { get; set; }

    long CompletedBytes { get; set; }

    long CanceledBytes { get; set; }

    long SuspendedBytes { get; set; }

    int RemainingCount { get; }

    int RemainingCountWithoutSuspended { get; }

    long RemainingBytes { get; }

    int TotalCount { get; }

    long TotalBytes { get; }

    void Clear();

    void ClearWithoutEventsTriggering();

    /// <summary>
    /// Takes a single TransferStatsValue in place of setting each counter separately.
    /// </summary>
    void Update(TransferStatsValue value);
}
