using JetBrains.Annotations;

namespace Amazon.CloudDrive.Database;

public static class TransferStatusExtensions
{
    /// <summary>
    ///     Status is complete, means that we're no longer dealing with this file
    ///     in this batch.
    /// </summary>
    public static bool IsFinalizedState(this TransferStatus status)
    {
        // Any status not listed counts as still active in the batch, so a new terminal status must
        // be added here.
        return status is TransferStatus.Completed or TransferStatus.Canceled or TransferStatus.Errored or TransferStatus.Ignored or TransferStatus.Skipped or TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads;
    }
}
