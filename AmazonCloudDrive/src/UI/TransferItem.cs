/*
 * Adds retry and creation data to a record item and specializes status text and viewability for
 * uploads, downloads and sync. Download and sync items pick their strings by precedence: Errored
 * reports the error, a waiting or retrying transfer that needs attention shows a warning, and
 * otherwise the status text is shown. UploadItem hands both choices to status extension methods.
 */
using System;
using System.ComponentModel;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.UI.Helpers;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// A transfer item converts an instance of <see cref="ITransferRecord"/> into Xaml
    /// consumable properties.
    /// </summary>
    public abstract class TransferItem : RecordItem, IDisplayItem, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// The base constructor runs first and rejects a null record before the retry fields are
        /// read.
        /// </summary>
        protected TransferItem(ITransferRecord record) : base(record)
        {
            Retries = record.Retries;
            // Transfer items always show the last modified date, whereas AutoSaveNode shows it
            // only when it has an item.
            ShowLastModifiedDate = true;
            CreatedDate = record.CreatedDate;
            NextRetry = record.NextRetry;
        }

        public int Retries { get; }
        public bool ShowLastModifiedDate { get; }
        public DateTimeOffset CreatedDate { get; }
        public DateTimeOffset? NextRetry { get; }
    }

    /// <summary>
    /// An instance of <see cref="UploadItem"/> converts from an <see cref="ITransferRecord"/> into Xaml consumable
    /// properties.
    /// </summary>
    public class UploadItem : TransferItem
    {

        public UploadItem(ITransferRecord record) : base(record)
        {
            if (record is null)
            {
                throw new ArgumentNullException("record", "[NullGuard] record is null.");
            }
        }

        /// <summary>
        /// Viewable when completed and holding a node id, or whenever skipped, even without a node
        /// id.
        /// </summary>
        public override bool CanViewItem
        {
            get
            {
                if (base.CanViewItem && !string.IsNullOrEmpty(NodeId))
                {
                    return true;
                }
                return UserStatus.Equals(UserStatus.Skipped);
            }
        }

        public override string StatusString
        {
            get
            {
                return Status.GetDisplayString(ErrorCode, ErrorNeedsUserAttention);
            }
        }

        public override string StatusToolTip
        {
            get
            {
                return Status.GetToolTip(ErrorCode);
            }
        }
    }

    /// <summary>
    /// An <see cref="DownloadItem"/> that converts from an instance of <see cref="ITransferRecord"/> into Xaml
    /// consumable properties.
    /// </summary>
    public class DownloadItem : TransferItem
    {
        public DownloadItem(ITransferRecord record) : base(record)
        {
            if (record is null)
            {
                throw new ArgumentNullException(nameof(record), "[NullGuard] record is null.");
            }
        }

        /// <summary>
        /// Requires a local path as well as completion.
        /// </summary>
        public override bool CanViewItem
        {
            get
            {
                return base.CanViewItem && !string.IsNullOrEmpty(FullPath);
            }
        }

        public override string StatusString
        {
            get
            {
                // Errored shows the short error text, a transfer needing attention shows a
                // warning, and anything else shows the download status text.
                if (Status != TransferStatus.Errored)
                {
                    if (!RetryNeedsUserAttention)
                    {
                        return Status.GetDownloadString();
                    }
                    return Strings.clouddrive_desktop_statuswindow_statuswarning;
                }
                return ErrorCode.GetShortString();
            }
        }

        /// <summary>
        /// Same precedence as StatusString, but the attention case adds a line saying the transfer
        /// will retry.
        /// </summary>
        public override string StatusToolTip
        {
            get
            {
                if (Status == TransferStatus.Errored)
                {
                    return ErrorCode.GetDownloadLongString();
                }
                if (RetryNeedsUserAttention)
                {
                    return ErrorCode.GetDownloadLongString() + Environment.NewLine + Strings.clouddrive_desktop_statuswindow_errorlong_willretry;
                }
                return Status.GetDownloadString();
            }
        }
    }

    /// <summary>
    /// An instance of <see cref="SyncItem"/> converts an underlying <see cref="ITransferRecord"/> instance
    /// into a Xaml consumable properties.
    /// </summary>
    public class SyncItem : TransferItem
    {
        public SyncItem(ITransferRecord record) : base(record)
        {
            if (record is null)
            {
                throw new ArgumentNullException("record", "[NullGuard] record is null.");
            }
        }

        public SyncStatus SyncStatus => Status.ToSyncStatus();

        /// <summary>
        /// Same precedence as the download strings, but it falls back to the sync status text.
        /// </summary>
        public override string StatusString
        {
            get
            {
                if (Status == TransferStatus.Errored)
                {
                    return ErrorCode.GetShortString();
                }
                if (RetryNeedsUserAttention)
                {
                    return Strings.clouddrive_desktop_statuswindow_statuswarning;
                }
                return Status.GetSyncString();
            }
        }

        /// <summary>
        /// Gets the display string in sync transfer view.
        /// </summary>
        public override string DisplayStatusString => $"{StatusString}: {Progress:P0}";

        /// <summary>
        /// Completing has its own detail text and is checked before the error cases; the attention
        /// case adds the will-retry line.
        /// </summary>
        public override string StatusToolTip
        {
            get
            {
                if (Status == TransferStatus.Completing)
                {
                    return Strings.clouddrive_desktop_statuswindow_statuscompleting_detail;
                }
                if (Status == TransferStatus.Errored)
                {
                    return ErrorCode.GetLongString();
                }
                if (RetryNeedsUserAttention)
                {
                    return ErrorCode.GetLongString() + Environment.NewLine + Strings.clouddrive_desktop_statuswindow_errorlong_willretry;
                }
                return Status.GetSyncString();
            }
        }
    }
}
