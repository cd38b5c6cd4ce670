/*
 * Turns each part-completed event into an update of one row. The row is found by file path through
 * the subclass, and the completed-part count of the upload is kept in a dictionary keyed by upload
 * id. The remaining parts and seconds are derived from that count. The first event of an upload
 * seeds the count from the part coordinator; each later one adds one without reading the records
 * again. ClearDictionary drops every count, so the next event of each upload seeds again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.MultipartUpload;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews
{
    /// <summary>
    /// Base of the backup file lists: shows the progress of multipart uploads on their rows, counting
    /// the completed parts of each upload (read once from the part records, then one more per
    /// part-completed event).
    /// </summary>
    public abstract class TransferItemsViewModelBase : ReactiveLiteObject
    {
        private readonly IPartCoordinator _partCoordinator;
        /// <summary>
        /// Upload id to completed parts; every read and write holds a lock on this dictionary
        /// itself.
        /// </summary>
        private readonly Dictionary<string, int> _completedPartsByUploadId = new Dictionary<string, int>();

        protected TransferItemsViewModelBase([NotNull] IPartCoordinator partCoordinator)
        {
            _partCoordinator = partCoordinator ?? throw new ArgumentNullException(nameof(partCoordinator));
        }

        /// <summary>The row showing the file, if it is listed.</summary>
        [CanBeNull]
        protected abstract RecordItem GetRecordItem(string filePath);

        protected void UpdateMultipartUploadProgressAndRemainingTime(MultipartUploadPartCompletedEvent partCompleted)
        {
            var item = GetRecordItem(partCompleted.FilePath);
            // An event for an unlisted file or without an upload id changes nothing, not even the
            // count.
            if (item == null || partCompleted.UploadId == null)
            {
                return;
            }

            int completedParts;
            lock (_completedPartsByUploadId)
            {
                if (_completedPartsByUploadId.TryGetValue(partCompleted.UploadId, out completedParts))
                {
                    completedParts++;
                }
                else
                {
                    // The seed is whatever completed part records exist at this moment; the query
                    // runs inside the lock, so other events wait for it.
                    completedParts = _partCoordinator.GetParts(partCompleted.NodeId, partCompleted.UploadId, TransferStatus.Completed).Count();
                }

                _completedPartsByUploadId[partCompleted.UploadId] = completedParts;
            }

            // For example, 10 total parts with 4 counted leaves 6; a count above the total clamps
            // to 0 instead of going negative.
            var remainingParts = Math.Max(partCompleted.TotalPartsCount - completedParts, 0);
            // For example, 6 parts of 8,000,000 at a rate of 4,000,000 per second give 12 seconds;
            // the double cast keeps the product from integer overflow, and a zero rate gives 0.
            var remainingSeconds = partCompleted.Bps > 0 ? (double)remainingParts * partCompleted.PartSize / partCompleted.Bps : 0;
            item.UpdateMultipartUploadProgressAndRemainingTime(partCompleted.TotalPartsCount, remainingParts, remainingSeconds);
        }

        /// <summary>
        /// After this, the next event of each upload seeds its count from the part records again.
        /// </summary>
        protected void ClearDictionary()
        {
            lock (_completedPartsByUploadId)
            {
                _completedPartsByUploadId.Clear();
            }
        }
    }
}
