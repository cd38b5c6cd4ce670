using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.FileSystem.Model;
using SQLite;

namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    /// <summary>
    /// A row of the sync database's files table: one local file or folder of the sync folder and
    /// the cloud node it is linked to. Setting LocalPath also sets LocalName and LocalParentPath;
    /// rows read from the database set the three columns one by one. Two copies of a row are equal
    /// while they agree on the item, its node and its sync state (IsLatestFileRecord tells a stale
    /// copy so); the times the sync keeps for itself do not count.
    /// </summary>
    [Table("files")]
    [TableMapper(typeof(FileRecordMapper))]
    public class FilesSyncRecord : ISyncRecord, IEquatable<FilesSyncRecord>
    {
        private string _localPath;
        private string _localName;
        private string _localParentPath;
        private SyncStatus _reportedStatus;

        public FilesSyncRecord()
        {
        }

        public FilesSyncRecord(IFileSystemObject fileSystemObject)
        {
            if (fileSystemObject == null) throw new ArgumentNullException(nameof(fileSystemObject));

            SetPath(fileSystemObject.Path);
            TargetType = fileSystemObject.TargetType;
            Size = fileSystemObject.Size;
            CreatedDate = fileSystemObject.CreatedDate;
            ModifiedDate = fileSystemObject.ModifiedDate;
            Added = DateTimeOffset.Now;
            Changed = Added;
        }

        [PrimaryKey, AutoIncrement, Column("id")]
        public long Id { get; set; }

        [Column("root")]
        public bool IsRoot { get; set; }

        // The unique indexes the migrations give an older database (a new one is built from this mapping).
        [Column("local_path"), Unique(Name = "IX_file_path")]
        public string LocalPath
        {
            get => _localPath;
            set => SetPath(value);
        }

        // The name and parent path follow LocalPath; their setters are there for the table mapping.
        [Column("local_name")]
        public string LocalName
        {
            get => _localName;
            set => _localName = value;
        }

        [Column("local_parent_path")]
        public string LocalParentPath
        {
            get => _localParentPath;
            set => _localParentPath = value;
        }

        /// <summary>
        /// The path shown to the customer while the record is in error; cleared when it is retried.
        /// </summary>
        [Column("display_path")]
        public string DisplayPath { get; set; }

        [Column("node_id"), Unique(Name = "IX_node_id")]
        public string NodeId { get; set; }

        [Column("uuid")]
        public string Uuid { get; set; }

        [Column("status")]
        public SyncStatus Status { get; set; }

        /// <summary>
        /// The status its badge shows: a folder's is rolled up from what it holds (the folder status
        /// queries write it), a file reports its own.
        /// </summary>
        [Column("reported_status")]
        public SyncStatus ReportedStatus
        {
            get => TargetType == TargetType.Folder ? _reportedStatus : Status;
            set => _reportedStatus = value;
        }

        [Column("cloud_status")]
        public CloudStatus CloudStatus { get; set; }

        [Column("transfer_type")]
        public SyncTransferType TransferType { get; set; } = SyncTransferType.NonBlocking;

        [Column("target_type")]
        public TargetType TargetType { get; set; }

        [Column("error_code")]
        public TransferError ErrorCode { get; set; }

        [Column("retry_reason")]
        public RetryReason RetryReason { get; set; }

        [Column("retries")]
        public int Retries { get; set; }

        [Column("next_retry")]
        public DateTimeOffset? NextRetry { get; set; }

        [Column("retry_timer_start")]
        public DateTimeOffset? RetryTimerStart { get; set; }

        [Column("completion_started")]
        public DateTimeOffset? CompletionStarted { get; set; }

        [Column("status_changed")]
        public DateTimeOffset StatusChanged { get; set; }

        [Column("last_synced")]
        public DateTimeOffset? LastSynced { get; set; }

        [Column("added")]
        public DateTimeOffset Added { get; set; }

        [Column("changed")]
        public DateTimeOffset Changed { get; set; }

        [Column("size")]
        public long Size { get; set; }

        [Column("created_date")]
        public DateTimeOffset CreatedDate { get; set; }

        [Column("modified_date")]
        public DateTimeOffset ModifiedDate { get; set; }

        /// <summary>
        /// Hashes of the content last uploaded, as hex text.
        /// </summary>
        [Column("crc")]
        public string Crc { get; set; }

        [Column("md5")]
        public string Md5 { get; set; }

        [Column("local_id")]
        public string LocalId { get; set; }

        [Column("local_id_created")]
        public DateTimeOffset? LocalIdCreated { get; set; }

        [Ignore]
        public string Path => LocalPath;

        [Ignore]
        public string FriendlyName => LocalName;

        [Ignore]
        public string ParentId => null;

        [Ignore]
        public string ScheduleId => null;

        [Ignore]
        public DateTimeOffset SortDate => StatusChanged;

        TransferStatus IRecord.Status => SyncStatusExtensions.ToTransferStatus(Status, Retries);

        /// <summary>
        /// Sets the local path and the name and parent path taken from it.
        /// </summary>
        public void SetPath(string localPath)
        {
            _localPath = localPath;
            var trimmed = localPath?.TrimEnd('/');
            _localName = trimmed == null ? null : System.IO.Path.GetFileName(trimmed);
            _localParentPath = trimmed == null ? null : System.IO.Path.GetDirectoryName(trimmed);
        }

        public void SetLocalPathFromDatabase(string value) => _localPath = value;

        public void SetLocalNameFromDatabase(string value) => _localName = value;

        public void SetLocalParentPathFromDatabase(string value) => _localParentPath = value;

        public override string ToString() => $"{TargetType} \"{LocalPath}\" ({Status}, node {NodeId})";

        public bool Equals(FilesSyncRecord other) =>
            other is not null && Id == other.Id && LocalPath == other.LocalPath && NodeId == other.NodeId && Uuid == other.Uuid &&
            TargetType == other.TargetType && Status == other.Status && CloudStatus == other.CloudStatus && Size == other.Size && Md5 == other.Md5;

        public override bool Equals(object obj) => Equals(obj as FilesSyncRecord);

        public override int GetHashCode() => Id.GetHashCode();

        public static bool operator ==(FilesSyncRecord left, FilesSyncRecord right) => left?.Equals(right) ?? right is null;

        public static bool operator !=(FilesSyncRecord left, FilesSyncRecord right) => !(left == right);
    }
}
