/*
 * Reads the global transfer counts to build a status summary line and to answer yes-or-no
 * questions about progress and errors. Only counts are read; byte totals play no part.
 */
namespace Amazon.CloudDrive.Infrastructure.State.Transfer
{
    using System;

    using Amazon.CloudDrive.Resources;

    public static class TransferStateExtensions
    {
        public static string ToStatusPopupSummary(this IGlobalTransferState transferState)
        {
            if (transferState == null) throw new ArgumentNullException("transferState");

            var stats = transferState.Stats;
            // Pending here means in progress plus queued, and suspended items are left out. With 0
            // failed, 2 in progress and 1 queued, the remaining text gets 3.
            if (stats.FailedCount == 0 && stats.InProgressCount + stats.QueuedCount > 0)
            {
                return string.Format(Strings.clouddrive_desktop_statuspopup_stats_remaining, stats.InProgressCount + stats.QueuedCount);
            }
            // The singular or plural error text is chosen by comparing the failed count with 1.
            if (stats.FailedCount == 1)
            {
                if (stats.InProgressCount + stats.QueuedCount > 0)
                {
                    return string.Format(Strings.clouddrive_desktop_statuspopup_stats_remaininganderror, stats.InProgressCount + stats.QueuedCount, stats.FailedCount);
                }
                return string.Format(Strings.clouddrive_desktop_statuspopup_stats_error, stats.FailedCount);
            }
            if (stats.FailedCount > 1)
            {
                if (stats.InProgressCount + stats.QueuedCount > 0)
                {
                    return string.Format(Strings.clouddrive_desktop_statuspopup_stats_remaininganderrors, stats.InProgressCount + stats.QueuedCount, stats.FailedCount);
                }
                return string.Format(Strings.clouddrive_desktop_statuspopup_stats_errors, stats.FailedCount);
            }
            // Reached when nothing failed and nothing is in progress or queued, including when
            // only suspended items are left.
            return string.Empty;
        }

        public static bool Completed(this IGlobalTransferState transferState)
        {
            if (transferState == null) throw new ArgumentNullException("transferState");

            // Unlike Pending, this treats suspended items as unfinished, so 0 in progress, 0
            // queued and 1 suspended counts as neither completed nor pending.
            return transferState.Stats.InProgressCount + transferState.Stats.QueuedCount + transferState.Stats.SuspendedCount == 0;
        }

        public static bool Pending(this IGlobalTransferState transferState)
        {
            if (transferState == null) throw new ArgumentNullException("transferState");

            return transferState.Stats.InProgressCount + transferState.Stats.QueuedCount > 0;
        }

        public static bool Suspended(this IGlobalTransferState transferState)
        {
            if (transferState == null) throw new ArgumentNullException("transferState");

            // True only when nothing is in progress or queued but at least one item is suspended.
            return !transferState.Pending() && transferState.Stats.SuspendedCount > 0;
        }

        public static bool WithErrors(this IGlobalTransferState transferState)
        {
            if (transferState == null) throw new ArgumentNullException("transferState");

            return transferState.Stats.FailedCount > 0;
        }

        public static bool WithoutErrors(this IGlobalTransferState transferState)
        {
            if (transferState == null) throw new ArgumentNullException("transferState");

            return transferState.Stats.FailedCount == 0;
        }
    }
}
