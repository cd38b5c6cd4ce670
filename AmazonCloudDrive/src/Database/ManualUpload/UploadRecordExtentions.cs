using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using static Amazon.CloudDrive.HealthMetrics;
using SQLite;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    [ExcludeFromCodeCoverage]
    public class ScheduleInfo
    {
        [Column("schedule_id")]
        public string ScheduleId { get; set; }
    }

    public static class UploadRecordExtensions
    {
        /// <summary>
        /// Any ScheduleId other than "ManualUpload" counts as an automatic backup, including null.
        /// </summary>
        public static bool IsAutoSave(this UploadRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            return record.ScheduleId != "ManualUpload";
        }

        public static string GetTransferStatusHealthMetricName(this UploadRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            return record.IsAutoSave() ? "BackupStatus" : "UploadStatus";
        }

        public static string GetTransferErrorHealthMetricName(this UploadRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            return record.IsAutoSave() ? "BackupError" : "UploadError";
            }

        public static Fatal GetTransferFatalHealthMetricName(this UploadRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            return record.IsAutoSave() ? Fatal.BackupUploadMaxRetriesExceeded : Fatal.ManualUploadMaxRetriesExceeded;
        }

        public static string GetTransferHealthMetricName(this UploadRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            return record.IsAutoSave() ? "BackupUploads" : "Uploads";
        }

        public static HashStream GetMonitorMetricStream(this UploadRecord record, Stream stream)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));
            if (stream == null) throw new ArgumentNullException(nameof(stream));

            if (record.IsAutoSave())
            {
                return new MonitorBackupMetricsStream(stream, record.Path);
            }

            return new MonitorUploadMetricsStream(stream, record.Path);
        }

        /// <summary>
        /// Automatic backups never rename on conflict. Only manual photo imports rename the
        /// existing item.
        /// </summary>
        public static CloudDriveConflictResolution GetConflictResolution(
            this UploadRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            if (record.IsAutoSave())
            {
                return CloudDriveConflictResolution.None;
            }

            return record.UploadType == UploadType.PhotosImport
                       ? CloudDriveConflictResolution.RenameExisting
                       : CloudDriveConflictResolution.None;
        }

        /// <summary>
        /// Deduplication is suppressed for every upload type except PhotosImport and Deduped. Those
        /// two return null, so no suppression is sent.
        /// </summary>
        public static SuppressFileUpload? GetSuppressFileUpload(
            this UploadRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            if (record.UploadType != UploadType.PhotosImport &&
                record.UploadType != UploadType.Deduped)
            {
                return SuppressFileUpload.Deduplication;
            }

            return null;
        }

        /// <summary>
        /// After a timeout or a node still completing, the node may already exist, so it is looked
        /// up by local id.
        /// </summary>
        public static bool ShouldForceNodeIdLookupUsingLocalId(this UploadRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            return record.RetryReason == RetryReason.RequestTimeOut ||
                   record.RetryReason == RetryReason.PendingNodeCompleting;
        }

        public static bool ShouldSuppressMd5Check(this UploadRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));
            return record.RetryReason == RetryReason.Reupdate;
        }

        /// <summary>
        /// The limit is 5 × 1024³ = 5,368,709,120 bytes. A video of exactly that size still counts
        /// as small.
        /// </summary>
        public static bool IsVideoAndSizeLargerThan5GB(this UploadRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            // cloudDriveService.UploadFileSmall will throw if its a video and larger than 5 GB.
            // This strange rule is because the old CD uploader uploaded videos in file parts,
            // but the size limit for parts was restricted to 5GB. The exception is to suppress
            // that limit (because videos cannot be uploaded in file parts today)
            return record.ContentType == ContentType.Video &&
                   record.Size > 5L * 1024 * 1024 * 1024;
        }

        /// <summary>
        /// Size must be strictly greater than minSize, and large videos are never multipart.
        /// Example: minSize 100 MB with a 6 GB video gives false, while a 6 GB image gives true.
        /// </summary>
        public static bool IsMultipartUpload(this UploadRecord record, long minSize)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            return !IsVideoAndSizeLargerThan5GB(record) && record.Size > minSize;
        }

        // For monitoring purposes only!
        public static bool IsLegacyUpload(this UploadRecord record, bool tryResume)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            // We log if the upload is considered to be a "legacy" upload for monitoring
            // purposes only! This is used to calculate the health metrics for multipart
            // uploads, which can then be compared against "legacy" uploads. Legacy in this
            // context means an upload that uses the old uploading mechanism. Videos larger
            // than 5 GB can never use the new upload mechanism, but a feature toggle may
            // decide to use or not use it based on the record itself.
            return tryResume || record.IsVideoAndSizeLargerThan5GB();
        }

        public static string GetContentType(this UploadRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            // Unknown and future content types all report as "Other".
            switch (record.ContentType)
            {
                case ContentType.Image:
                    return "Image";
                case ContentType.Video:
                    return "Video";
                default:
                    return "Other";
            }
        }

        /// <summary>
        /// Both bounds are inclusive and are passed in by the caller. The pivot names assume they
        /// are 5 MB and 20 MB, so other bounds make the names misleading.
        /// </summary>
        public static Enum GetPivotNameByFileSize(this UploadRecord record, long lower, long upper)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            return record.Size <= lower ? Pivots.FileSize.SizeZeroTo5Mb :
                record.Size <= upper ? Pivots.FileSize.Size5To20Mb :
                Pivots.FileSize.Size20MbPlus;
        }
    }

}
