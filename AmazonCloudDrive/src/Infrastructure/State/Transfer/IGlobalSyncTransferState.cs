namespace Amazon.CloudDrive.Infrastructure.State.Transfer;

/// <summary>
/// The global sync transfer state: its Stats and WorkerState come from IGlobalTransferState.
/// </summary>
public interface IGlobalSyncTransferState : IGlobalTransferState
{
}
