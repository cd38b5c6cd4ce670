/*
 * Worker state that also holds a PauseSource, given with each Refresh and defaulting to None.
 */
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Infrastructure.State.Workers;

public interface IPausableWorkerState : IWorkerState
{
    PauseSource PauseSource { get; }

    void Refresh(AggregatedWorkerState state, PauseSource pauseSource = PauseSource.None);
}
