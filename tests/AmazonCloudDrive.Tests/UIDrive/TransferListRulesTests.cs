/*
 * Checks how the restore and backup lists turn a filter into stored statuses and how rows render
 * their status text and byte sizes. Each test calls a static mapping, a row or a size value
 * directly and compares the result with an expected value, so no database or window is needed and
 * no state is shared between tests.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.DriveWindow;
using Xunit;

namespace AmazonCloudDrive.Tests.UIDrive
{
    // The status filters of the restore and backup lists, and the sizes their rows show.
    public class TransferListRulesTests
    {
        /// <summary>
        /// Each row pairs one list filter with one stored status. Processing leaves out Waiting and
        /// Failed leaves out Completed, so a filter does not also take in the statuses of
        /// neighbouring filters.
        /// </summary>
        [Theory]
        [InlineData(TransferItemFilter.All, TransferStatus.Errored, true)]
        [InlineData(TransferItemFilter.Waiting, TransferStatus.Retrying, true)]
        [InlineData(TransferItemFilter.Processing, TransferStatus.MultipartUploadCompleting, true)]
        [InlineData(TransferItemFilter.Processing, TransferStatus.Waiting, false)]
        [InlineData(TransferItemFilter.Failed, TransferStatus.Errored, true)]
        [InlineData(TransferItemFilter.Failed, TransferStatus.Completed, false)]
        [InlineData(TransferItemFilter.Skipped, TransferStatus.Ignored, true)]
        public void EachFilterShowsItsStatuses(TransferItemFilter filter, TransferStatus status, bool shown)
        {
            Assert.Equal(shown, StatusUiToTransferDatabaseMappings.Includes(filter, status));
        }

        [Fact]
        public void ARestoreRowBeingCompletedShowsItsStatus()
        {
            // The record is wrapped in a row, and the row's StatusString must give the localized
            // text for Completing.
            var row = new DownloadItem(new DownloadRecord { NodeId = "node", Path = "/tmp/photo.jpg", Size = 7, Status = TransferStatus.Completing });
            Assert.Equal(Strings.clouddrive_desktop_statuswindow_statuscompleting, row.StatusString);
        }

        [Fact]
        public void AllIsNoDatabaseFilter()
        {
            // A null status filter means the query adds no status condition, so All must map to
            // null and not to a list of every status.
            Assert.Null(StatusUiToTransferDatabaseMappings.ToTransferStatusFilter(TransferItemFilter.All));
        }

        [Theory]
        [InlineData(0L, "0 bytes")]
        [InlineData(1023L, "1023 bytes")]
        [InlineData(1536L, "1.5 KB")]
        [InlineData(5L * 1024 * 1024 * 1024, "5 GB")]
        public void SizesUseTheLargestWholeUnit(long bytes, string shown)
        {
            // 1023 stays in bytes because it is below 1024. 1536 is 1.5 × 1024, so it shows as 1.5
            // KB. 5 × 1024³ shows as 5 GB. Case is ignored, so "KB" and "kb" both pass.
            Assert.Equal(shown, new FileSize(bytes).ToString(), ignoreCase: true);
        }
    }
}
