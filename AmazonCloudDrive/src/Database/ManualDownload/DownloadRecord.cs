/*
 * Describes one row of the "downloads" table, which sqlite-net fills from and writes back to by
 * column name, and presents it through the ITransferRecord shape shared with uploads. The
 * constructor starts every new row as a waiting transfer with no error, no retries and zero size.
 * Index attributes on path, status and parent_path support lookups by those columns. The remaining
 * members are read-only views derived from the stored columns.
 */
using System;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Helpers;
using SQLite;

namespace Amazon.CloudDrive.Database.ManualDownload
{
    [Table("downloads")]
    public class DownloadRecord : ITransferRecord
    {
        /// <summary>
        /// New records begin in the Waiting state with zero retries and no error, and are stamped
        /// with a creation time; Id stays 0 until the auto-increment insert assigns it.
        /// </summary>
        public DownloadRecord()
        {
            Retries = 0;
            Status = TransferStatus.Waiting;
            StatusChanged = DateTimeOffset.Now;
            ErrorCode = TransferError.None;
            Size = 0;
            Added = TimestampHelper.UtcNow();
        }

        [Column("id")]
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }

        [Column("node_id")]
        public string NodeId { get; set; }

        [Column("node_kind")]
        public string NodeKind { get; set; }

        /// <summary>
        /// Maps the stored node kind string to a TargetType by exact, case-sensitive match: "FILE"
        /// gives File, "FOLDER" gives Folder, "VISUAL_COLLECTION" gives Album, and anything else,
        /// null included, gives Unknown.
        /// </summary>
        public TargetType TargetType
        {
            get
            {
                if (NodeKind == "FILE") return TargetType.File;
                if (NodeKind == "FOLDER") return TargetType.Folder;
                if (NodeKind == "VISUAL_COLLECTION") return TargetType.Album;

                return TargetType.Unknown;
            }
        }

        [Column("path"), Indexed(Name = "IX_path")]
        public string Path { get; set; }

        [Column("size")]
        public long Size { get; set; }

        [Column("md5")]
        public string Md5 { get; set; }

        [Column("created_date")]
        public DateTimeOffset CreatedDate { get; set; }
        [Column("modified_date")]
        public DateTimeOffset ModifiedDate { get; set; }

        [Column("status"), Indexed(Name = "IX_status")]
        public TransferStatus Status { get; set; }

        [Column("status_changed")]
        public DateTimeOffset StatusChanged { get; set; }

        [Column("added")]
        public DateTimeOffset Added { get; set; }

        [Column("retries")]
        public int Retries { get; set; }

        [Column("next_retry")]
        public DateTimeOffset? NextRetry { get; set; }

        [Column("retry_reason")]
        public RetryReason RetryReason { get; set; }

        [Column("error_code")]
        public TransferError ErrorCode { get; set; }

        [Column("parent_path"), Indexed(Name = "IX_downloads_parent_path")]
        public string ParentPath { get; set; }

        [Column("is_expanded")]
        public bool IsExpanded { get; set; }
        [Column("is_visible")]
        public bool IsVisible { get; set; }

        public override string ToString()
        {
            return $"{Status} - {Path} - {NodeId}";
        }

        public DateTimeOffset SortDate => Added;
        /// <summary>
        /// Shows only the final name segment of Path, so "a/b/photo.jpg" displays as "photo.jpg".
        /// </summary>
        public string FriendlyName => PathEx.GetFileName(Path);

        /// <summary>
        /// Downloads carry no schedule or parent id, so both interface members always return null.
        /// </summary>
        public string ScheduleId => null;
        public string ParentId => null;

    }
}
