/*
 * Copies a transfer record into read-only display properties; progress and remaining time are the
 * only values that change after construction. Progress comes either from a subscribed
 * FileTransferProgressEvent stream for the record's own path or from multipart part counts.
 * UserStatus, CanViewItem and GetWebLink derive from the status and error code. DefaultComparer
 * groups items by status category, then by sort date. Subclasses supply the status strings.
 */
using System;
using System.Linq;
using System.Reactive.Linq;

using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Helpers.SupportedContentTypes;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI.Helpers;

namespace Amazon.CloudDrive.UI
{
    public abstract class RecordItem : ReactiveLiteObject
    {
        /// <summary>
        /// Current progress stream subscription; each matching subscribe replaces it, and it is
        /// disposed with the item.
        /// </summary>
        private IDisposable _progressSubscription;

        private double _progress;

        private TimeSpan _remainingTimeInSeconds;

        public abstract string StatusString { get; }

        public abstract string StatusToolTip { get; }

        public RecordItem(IRecord record)
        {
            if (record is null)
            {
                throw new ArgumentNullException("record", "[NullGuard] record is null.");
            }
            Id = record.Id;
            NodeId = record.NodeId;
            ParentId = record.ParentId;
            FriendlyName = record.FriendlyName;
            FullPath = record.Path;
            LastModifiedDate = record.StatusChanged;
            SizeBytes = record.Size;
            Status = record.Status;
            ErrorCode = record.ErrorCode;
            SortDate = record.SortDate;
            TargetType = record.TargetType;
            // TargetType is tested as flags, so any value containing Album or Folder shows an
            // empty size.
            ShowEmptySize = record.TargetType.HasFlag(TargetType.Album) || record.TargetType.HasFlag(TargetType.Folder);
            Progress = 0.0;
            // Minus one second marks the remaining time as unknown until a progress update
            // computes it.
            RemainingTimeInSeconds = TimeSpan.FromSeconds(-1.0);
        }

        public long Id { get; }

        public string NodeId { get; }

        public string ParentId { get; }

        public virtual string DisplayStatusString
        {
            get
            {
                // Remaining time followed by the progress percentage with no decimals, e.g. a
                // progress of 0.25 shows as 25 percent.
                return DateTimeExtensions.ToRemainingShortString(RemainingTimeInSeconds) + " (" + Progress.ToString("P0") + ")";
            }
        }

        public string FriendlyName { get; }

        public string FullPath { get; }

        public DateTimeOffset LastModifiedDate { get; }

        public long SizeBytes { get; }

        public TransferStatus Status { get; }

        public TransferError ErrorCode { get; }

        public DateTimeOffset SortDate { get; }

        public TargetType TargetType { get; }

        public bool ShowEmptySize { get; }

        /// <summary>
        /// The event is ignored for records of size zero, which would divide by zero in
        /// ProgressChanged, and for events about a different path. Any earlier subscription is
        /// disposed before it is replaced.
        /// </summary>
        public void SubscribeForProgress(FileTransferProgressEvent progress)
        {
            if (progress is null)
            {
                throw new ArgumentNullException("progress", "[NullGuard] progress is null.");
            }
            if (SizeBytes > 0L && FullPath == progress.FilePath)
            {
                _progressSubscription?.Dispose();
                _progressSubscription = progress.Changed.Subscribe((FileTransferProgressEvent p) => ProgressChanged(p));
                // Applies the current event at once, so progress shows without waiting for the
                // next change.
                ProgressChanged(progress);
            }
        }

        /// <summary>
        /// Progress is position over size: 250 of 1000 bytes gives 0.25, and at 50 bytes per second
        /// the remaining 750 bytes give 15 seconds. Remaining time keeps its old value when the
        /// rate is zero or the position has passed the size.
        /// </summary>
        private void ProgressChanged(FileTransferProgressEvent progress)
        {
            Progress = (double)progress.PositionBytes / SizeBytes;
            if (progress.Bps > 0L && SizeBytes >= progress.PositionBytes)
            {
                RemainingTimeInSeconds = TimeSpan.FromSeconds((double)(SizeBytes - progress.PositionBytes) / progress.Bps);
            }
        }

        /// <summary>
        /// Progress is the share of finished parts, e.g. 10 parts with 4 remaining gives 0.6, and
        /// the remaining seconds are taken as given; a zero part count changes nothing and so
        /// avoids dividing by zero.
        /// </summary>
        public void UpdateMultipartUploadProgressAndRemainingTime(int totalPartsCount, int remainingPartsCount, double remainingSeconds)
        {
            if (totalPartsCount != 0)
            {
                Progress = (double)(totalPartsCount - remainingPartsCount) / totalPartsCount;
                RemainingTimeInSeconds = TimeSpan.FromSeconds(remainingSeconds);
            }
        }

        protected override void Dispose(bool disposing)
        {
            _progressSubscription?.Dispose();
            base.Dispose(disposing);
        }

        public double Progress
        {
            get
            {
                // Capped on read, so a position beyond the recorded size still shows as complete;
                // the stored field keeps the raw ratio for change detection.
                return Math.Min(_progress, 1.0);
            }
            private set
            {
                RaiseAndSetIfChanged(ref _progress, value, "Progress");
            }
        }

        public TimeSpan RemainingTimeInSeconds
        {
            get
            {
                return _remainingTimeInSeconds;
            }
            private set
            {
                RaiseAndSetIfChanged(ref _remainingTimeInSeconds, value, "RemainingTimeInSeconds");
            }
        }

        public bool ErrorNeedsUserAttention
        {
            get
            {
                // True for every error code except None and the listed codes.
                return ErrorCode != TransferError.None && ErrorCode != TransferError.NetworkError && ErrorCode != TransferError.Unknown && ErrorCode != TransferError.NoResumeState && ErrorCode != TransferError.MultipartUploadCompletionInProgress && ErrorCode != TransferError.MultipartUploadAlreadyCompleted && ErrorCode != TransferError.BadRequest && ErrorCode != TransferError.TargetTypeUnknown && ErrorCode != TransferError.MultipartUploadUnknown;
            }
        }

        public bool RetryNeedsUserAttention
        {
            get
            {
                // Only a waiting or retrying transfer whose error needs the user counts.
                return (Status == TransferStatus.Retrying || Status == TransferStatus.Waiting) && ErrorNeedsUserAttention;
            }
        }

        public UserStatus UserStatus
        {
            get
            {
                // The attention case takes precedence over the plain status mapping.
                if (RetryNeedsUserAttention)
                {
                    return UserStatus.NeedsUserAttention;
                }
                return Status.ToUserStatus();
            }
        }

        public virtual bool CanViewItem
        {
            get
            {
                return UserStatus == UserStatus.Completed;
            }
        }

        public CloudDriveLink GetWebLink()
        {
            // WebFiles remains the result for items that cannot be viewed, for target types other
            // than File or Folder, and for non-media files without a parent id.
            CloudDriveLink cloudDriveLink = CloudDriveLink.WebFiles;
            if (!CanViewItem)
            {
                return cloudDriveLink ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Helpers.CloudDriveLink Amazon.CloudDrive.UI.RecordItem::GetWebLink()' is null.");
            }
            TargetType targetType = TargetType;
            if (targetType != TargetType.File)
            {
                if (targetType == TargetType.Folder)
                {
                    cloudDriveLink = CloudDriveLink.GetFolderLink(NodeId);
                }
            }
            else if (SupportedMimeMapping.IsImageType(FriendlyName) || SupportedMimeMapping.IsVideoType(FriendlyName))
            {
                // Image and video files, judged by file name, link to the photos view.
                cloudDriveLink = CloudDriveLink.GetPrimePhotosLinkForFile(NodeId);
            }
            else if (!string.IsNullOrEmpty(ParentId))
            {
                // Other files need the parent id to build their link.
                cloudDriveLink = CloudDriveLink.GetDriveLinkForFiles(NodeId, ParentId);
            }
            return cloudDriveLink ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Helpers.CloudDriveLink Amazon.CloudDrive.UI.RecordItem::GetWebLink()' is null.");
        }

        /// <summary>
        /// Lower status category first; within one category, the older sort date comes first.
        /// </summary>
        public static ExpressionComparer<RecordItem> DefaultComparer { get; } = new ExpressionComparer<RecordItem>((RecordItem x, RecordItem y) =>
        {
            int xCategory = GetCategoryFromStatus(x);
            int yCategory = GetCategoryFromStatus(y);
            if (xCategory == yCategory)
            {
                return x.SortDate.UtcTicks.CompareTo(y.SortDate.UtcTicks);
            }
            return xCategory.CompareTo(yCategory);
        });

        /// <summary>
        /// Processing is 0, Errored is 1, a status whose numeric value is 32 or more is 3, and
        /// everything else is 2.
        /// </summary>
        internal static int GetCategoryFromStatus(RecordItem transferItem)
        {
            if (transferItem.Status == TransferStatus.Processing)
            {
                return 0;
            }
            if (transferItem.Status == TransferStatus.Errored)
            {
                return 1;
            }
            if ((int)transferItem.Status >= 32)
            {
                return 3;
            }
            return 2;
        }
    }
}
