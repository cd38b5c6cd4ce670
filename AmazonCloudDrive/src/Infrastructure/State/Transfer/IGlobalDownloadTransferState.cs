namespace Amazon.CloudDrive.Infrastructure.State.Transfer;

/// <summary>
/// The global download transfer state: its Stats and WorkerState come from IGlobalTransferState.
/// </summary>
public interface IGlobalDownloadTransferState : IGlobalTransferState
{
}
