/*
 * Transfer state that also implements IXrayReport, can be refreshed and cleared, and may carry a
 * null pausable worker state.
 */
using Amazon.CloudDrive.Diagnostics.Xray;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer;

public interface IGlobalTransferState : ITransferState, IXrayReport
{
    void Refresh();

    [CanBeNull]
    IPausableWorkerState WorkerState { get; }

    void Clear();
}
