/*
 * Holds backup transfer state with three separate statistics counters for photos, videos and other
 * files, each created empty in the constructor and never replaced, since the properties are
 * get-only.
 */
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Workers;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer
{
    public class BackupTransferState : TransferState, IBackupTransferState
    {
        public BackupTransferState()
            : base()
        {
            PhotoStats = new TransferStats();
            VideoStats = new TransferStats();
            OtherStats = new TransferStats();
        }

        public ITransferStats PhotoStats { get; }
        public ITransferStats VideoStats { get; }
        public ITransferStats OtherStats { get; }
    }
}
