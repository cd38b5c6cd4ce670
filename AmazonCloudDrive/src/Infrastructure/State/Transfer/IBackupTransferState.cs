/*
 * Transfer state that adds separate photo, video and other stats to the inherited overall Stats.
 */
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer;

public interface IBackupTransferState : ITransferState
{
    ITransferStats PhotoStats { get; }

    ITransferStats VideoStats { get; }

    ITransferStats OtherStats { get; }
}
