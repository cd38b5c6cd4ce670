/*
 * Describes one row of the "uploads" table and supplies its own sqlite-net table mapper, so rows
 * are built and mapped without the default reflection path. The constructor marks each new record
 * as a normal, unsuspended, waiting upload with zero automatic and manual retries. A unique
 * composite index over path, destination node and schedule keeps one row per file per destination
 * per schedule. Two equality rules exist: equality with another UploadRecord compares identity
 * columns, while equality with an IAutoSaveRecord compares transfer state. The hash code draws
 * only on fields that the UploadRecord equality also compares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using static Amazon.CloudDrive.HealthMetrics;
using JetBrains.Annotations;
using SQLite;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    [Table("uploads")]
    [TableMapper(typeof (UploadRecordMapper))]
    public class UploadRecord : ITransferRecord, IEquatable<UploadRecord>
    {
        /// <summary>
        /// Local id, photo library path, edited path and precomputed MD5 start null, so later code
        /// must test them before use.
        /// </summary>
        public UploadRecord()
        {
            Retries = 0;
            Status = TransferStatus.Waiting;
            StatusChanged = DateTimeOffset.Now;
            ErrorCode = TransferError.None;
            Size = 0;
            Added = TimestampHelper.UtcNow();
            LocalId = null;
            UploadType = UploadType.Normal;
            PhotoLibraryPath = null;
            EditedPath = null;
            RetryReason = RetryReason.None;
            SuspendedReason = UploadSuspendedReason.None;
            PrecomputedMd5 = null;
            ManualRetries = 0;
        }

        [Column("id")]
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }

        [Column("node_id")]
        public string NodeId { get; set; }

        [Column("type"), Indexed("IX_upload_type", 1)]
        public TargetType TargetType { get; set; }

        /// <summary>
        /// Path is part one of the UIX_upload_record unique index, with DestinationNodeId and
        /// ScheduleId as parts two and three, so inserting a second row with all three equal fails.
        /// </summary>
        [Column("path"), Indexed("UIX_upload_record", 1, Unique = true), Indexed(Name = "IX_uploads_path")]
        public string Path { get; set; }

        [Column("edited_path")]
        public string EditedPath { get; set; }

        [Column("upload_root")]
        public string UploadRootPath { get; set; }

        [Column("upload_type")]
        public UploadType UploadType { get; set; }

        [Column("photo_library_path")]
        public string PhotoLibraryPath { get; set; }

        [Column("created_date")]
        public DateTimeOffset CreatedDate { get; set; }
        [Column("modified_date")]
        public DateTimeOffset ModifiedDate { get; set; }
        [Column("added")]
        public DateTimeOffset Added { get; set; }

        [Column("size")]
        public long Size { get; set; }

        [Column("status"), Indexed(Name = "IX_uploads_status")]
        public TransferStatus Status { get; set; }

        [Column("status_changed")]
        public DateTimeOffset StatusChanged { get; set; }

        [Column("retries")]
        public int Retries { get; set; }

        [Column("next_retry")]
        public DateTimeOffset? NextRetry { get; set; }

        [Column("retry_reason")]
        public RetryReason RetryReason { get; set; }

        [Column("retry_timer_start")]
        public DateTimeOffset? RetryTimerStart { get; set; }

        [Column("error_code")]
        public TransferError ErrorCode { get; set; }

        [Column("destination_node_id"), Indexed("UIX_upload_record", 2, Unique = true)]
        public string DestinationNodeId { get; set; }

        [Column("local_id")]
        public string LocalId { get; set; }

        [Column("parent_id")]
        public string ParentId { get; set; }

        [Column("local_id_created")]
        public DateTimeOffset? LocalIdCreated { get; set; }

        DateTimeOffset IRecord.SortDate => Added;
        string IRecord.FriendlyName => PathEx.GetFileName(Path);

        /// <summary>
        /// The column default "ManualUpload" applies only when the database supplies the value; the
        /// constructor leaves this property null.
        /// </summary>
        [Column("schedule_id"), Indexed("UIX_upload_record", 3, Unique = true), Indexed(Name = "IX_uploads_schedule_id")]
        [Default("ManualUpload")]
        public string ScheduleId { get; set; }

        /// <summary>
        /// A record is suspended exactly when SuspendedReason holds any value other than None.
        /// </summary>
        public bool IsSuspended => SuspendedReason != UploadSuspendedReason.None;

        [Column("suspended_reason"), Default(UploadSuspendedReason.None), Indexed("IX_upload_suspended", 1, Unique = false)]
        public UploadSuspendedReason SuspendedReason { get; set; }

        [CanBeNull]
        [Column("precomputed_md5")]
        public string PrecomputedMd5 { get; set; }

        [Column("content_type")]
        public ContentType ContentType { get; set; }

        [Column("upload_id")]
        public string UploadId { get; set; }
        [Column("is_expanded")]
        public bool IsExpanded { get; set; }
        [Column("is_visible")]
        public bool IsVisible { get; set; }

        [Column("manual_retries")]
        public int ManualRetries { get; set; }

        /// <summary>
        /// The exact runtime type must match, so an instance of a derived type never equals an
        /// UploadRecord even when all fields agree.
        /// </summary>
        public override bool Equals([CanBeNull] object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (GetType() != obj.GetType())
            {
                return false;
            }
            return ReferenceEquals(this, obj) || Equals((UploadRecord) obj);
        }

        /// <summary>
        /// Two records are equal only when Id, Path, DestinationNodeId and ScheduleId all match, so
        /// two unsaved records with Id 0 and the same three keys are equal.
        /// </summary>
        public bool Equals(
            [CanBeNull]
            UploadRecord other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Id.Equals(other.Id)
                   && string.Equals(Path, other.Path)
                   && string.Equals(DestinationNodeId, other.DestinationNodeId)
                   && string.Equals(ScheduleId, other.ScheduleId);
        }

        /// <summary>
        /// Compares transfer state rather than identity: parent, size, schedule, node, path,
        /// status, error, target type and retry reason must all match. Id is ignored, and a null
        /// argument throws instead of returning false.
        /// </summary>
        public bool Equals(IAutoSaveRecord other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            return string.Equals(ParentId, other.ParentId) &&
                   Size == other.Size &&
                   string.Equals(ScheduleId, other.ScheduleId) &&
                   string.Equals(NodeId, other.NodeId) &&
                   string.Equals(Path, other.Path) &&
                   Status == other.Status &&
                   ErrorCode == other.ErrorCode &&
                   TargetType == other.TargetType &&
                   RetryReason == other.RetryReason;
        }

        /// <summary>
        /// Mixes Path, DestinationNodeId and ScheduleId with the multiplier 397. Id is left out,
        /// and records that are equal under the UploadRecord comparison still share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = Path?.GetHashCode() ?? 0;
            hashCode = (hashCode * 397) ^ DestinationNodeId?.GetHashCode() ?? 0;
            hashCode = (hashCode * 397) ^ ScheduleId?.GetHashCode() ?? 0;
            return hashCode;
        }

        public override string ToString()
        {
            return $"[Path: {Path} | Destination:{DestinationNodeId} | ScheduleId:{ScheduleId} | Status:{Status}]";
        }

        /// <summary>
        /// Custom mapper named by the TableMapper attribute, used to create instances and list the
        /// mapped columns for this table.
        /// </summary>
        public class UploadRecordMapper : ITableMapper
        {
            private static readonly Action<PropertyInfo, object, object> _setValue = (prop, obj, val) => prop.SetValue(obj, val, null);
            private static readonly Func<PropertyInfo, object, object> _getValue = (prop, obj) => prop.GetValue(obj, null);

            /// <summary>
            /// Always returns a fresh UploadRecord whatever non-null type is passed, so the
            /// constructor defaults apply before column values are set.
            /// </summary>
            public object CreateInstance(Type t)
            {
                if (t == null) throw new ArgumentNullException(nameof(t));
                return new UploadRecord();
            }

            /// <summary>
            /// Maps every public instance property that has a setter and no Ignore attribute.
            /// Get-only members such as IsSuspended and explicit interface members such as SortDate
            /// therefore never become columns. Reads and writes go through the shared reflection
            /// delegates.
            /// </summary>
            public List<TableMapping.Column> GetColumns(Type t, CreateFlags createFlags = CreateFlags.None)
            {
                if (t == null) throw new ArgumentNullException(nameof(t));
                var type = GetSchema(t);
                var props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);
                var cols = new List<TableMapping.Column>();
                foreach (var p in props)
                {
                    var ignore = p.GetCustomAttributes(typeof(IgnoreAttribute), true).Length > 0;

                    if (p.CanWrite && !ignore)
                    {
                        cols.Add(new MappedColumn(p, _setValue, _getValue));
                    }
                }

                return cols;
            }

            /// <summary>
            /// The schema type is the requested type unchanged.
            /// </summary>
            public Type GetSchema(Type t)
            {
                if (t == null) throw new ArgumentNullException(nameof(t));
                return t;
            }
        }
    }
}
