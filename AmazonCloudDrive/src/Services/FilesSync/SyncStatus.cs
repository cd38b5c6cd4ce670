using System;
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// Flag values; the Dimension attribute records the status as a string in metrics.
    /// </summary>
    [Flags, Dimension(MetricType.String)]
    public enum SyncStatus
    {
        // Ok is how a completed, resolved operation leaves its record; Conflict how one leaves it
        // when more is left to do: waiting for the next pass to resolve it again. Declared before
        // the statuses they name, so a status prints (logs, metrics) by its own name.
        Ok = 0x20,
        Conflict = 0x1,
        None = 0x0,
        Waiting = 0x1,
        Processing = 0x2,
        Completing = 0x10,
        Synced = 0x20,
        // Suspended takes a bit TransferStatus leaves free, as the two enums convert by value.
        Suspended = 0x80,
        Errored = 0x200,
        Ignored = 0x400
    }
}
