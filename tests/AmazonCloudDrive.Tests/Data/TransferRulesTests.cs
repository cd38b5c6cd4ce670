/*
 * Pins down two enum rules case by case: which retry reasons count as network related, and which
 * transfer statuses are final.
 */
using Amazon.CloudDrive.Database;
using Xunit;

namespace AmazonCloudDrive.Tests.Data
{
    public class TransferRulesTests
    {
        [Theory]
        [InlineData(RetryReason.NetworkError, true)]
        [InlineData(RetryReason.PreviouslyPaused, true)]
        [InlineData(RetryReason.NoResumeState, true)]
        [InlineData(RetryReason.RequestTimeOut, true)]
        [InlineData(RetryReason.Error, false)]
        [InlineData(RetryReason.SizeChangedDuringUpload, false)]
        [InlineData(RetryReason.ManualRetry, false)]
        public void OnlyNetworkFailuresCountAsNetworkRetries(RetryReason reason, bool networkRelated)
        {
            // Network errors, request timeouts, earlier pauses and a missing resume state are
            // network related. A plain error, a size change during upload and a manual retry are
            // not.
            Assert.Equal(networkRelated, reason.IsNetworkRelated());
        }

        [Theory]
        [InlineData(TransferStatus.Completed, true)]
        [InlineData(TransferStatus.Errored, true)]
        [InlineData(TransferStatus.Skipped, true)]
        [InlineData(TransferStatus.Waiting, false)]
        [InlineData(TransferStatus.Retrying, false)]
        [InlineData(TransferStatus.MultipartUploadCompleting, false)]
        public void TransfersStillMovingAreNotFinalized(TransferStatus status, bool finalized)
        {
            // Completed, errored and skipped transfers are final. Waiting, retrying and a
            // multipart upload that is still completing are not.
            Assert.Equal(finalized, status.IsFinalizedState());
        }
    }
}
