/*
 * Transfer progress flags; Failed (16) combines with InProgress (4) or Completed (8), giving 20
 * and 24.
 */
using System;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer;

[Flags]
public enum AggregatedTransferState
{
    Unknown = 0,
    Preparing = 1,

    InProgress = 1 << 2,
    Completed = 1 << 3,
    Failed = 1 << 4,

    InProgressWithFailures = InProgress | Failed,
    CompletedWithFailures = Completed | Failed
}
