/*
 * Checks how a sync record's SyncStatus maps to the TransferStatus that the views show, and back.
 * A Waiting record shows as Waiting at 0 or 1 retries and as Retrying from 2, and Errored stays
 * Errored. Retrying maps back to Waiting, and a null status maps back to null.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.FilesSync;
using Xunit;

namespace AmazonCloudDrive.Tests.Sync
{
    // How the sync records' states show in the transfer views and come back from them.
    public class SyncStatusRulesTests
    {
        [Theory]
        [InlineData(SyncStatus.Waiting, 0, TransferStatus.Waiting)]
        [InlineData(SyncStatus.Waiting, 1, TransferStatus.Waiting)]
        [InlineData(SyncStatus.Waiting, 2, TransferStatus.Retrying)]
        [InlineData(SyncStatus.Errored, 5, TransferStatus.Errored)]
        public void WaitingShowsAsRetryingFromTheSecondRetry(SyncStatus status, int retries, TransferStatus shown)
        {
            Assert.Equal(shown, status.ToTransferStatus(retries));
        }

        [Fact]
        public void RetryingComesBackAsWaiting()
        {
            Assert.Equal(SyncStatus.Waiting, TransferStatus.Retrying.ToSyncStatus());
            Assert.Null(((TransferStatus?)null).ToSyncStatus());
        }
    }
}
