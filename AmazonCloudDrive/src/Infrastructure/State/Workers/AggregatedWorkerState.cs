/*
 * Worker state flags; ForceStopped is 12, so it includes Stopped's bit 4.
 */
using System;

namespace Amazon.CloudDrive.Infrastructure.State.Workers;

[Flags]
public enum AggregatedWorkerState
{
    Transitioning = 0,
    Running = 1,
    Paused = 1 << 1,
    Stopped = 1 << 2,
    ForceStopped = Stopped | (1 << 3)
}
