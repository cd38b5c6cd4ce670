/*
 * Flags for which backup kinds are present: 0 none, 1 scheduled, 2 one-time, 3 both.
 */
using System;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer;

[Flags]
public enum AggregatedBackupTransferState
{
    NoBackups = 0,
    ScheduledBackups = 1,
    OneTimeBackups = 2,
    ScheduledAndOneTimeBackups = ScheduledBackups | OneTimeBackups
}
