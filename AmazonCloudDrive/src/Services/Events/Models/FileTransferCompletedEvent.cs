/*
 * Performance events reported when a file transfer finishes, with one subclass per transfer kind:
 * backup upload, upload, download, sync upload and sync download. Each subclass names its health
 * metric by returning the nameof an enum type under HealthMetrics as HealthName, and its
 * TryGetEnum parses a string into that same enum type. The base class joins the two:
 * HealthNameEnum passes HealthName to TryGetEnum and takes the type of the result. The remaining
 * properties are plain settable values filled in by the producer.
 */
using System;

using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public abstract class FileTransferCompletedEvent : IPerformanceEvent
    {
        public abstract string HealthName { get; }
        public abstract Enum TryGetEnum(string str);

        /// <summary>
        /// The parsed value's type is the enum whether or not TryParse matched a member, since a
        /// failed parse leaves that enum's default value; for FileUploadCompletedEvent this yields
        /// the type HealthMetrics.Uploads.
        /// </summary>
        public Type HealthNameEnum => TryGetEnum(HealthName).GetType();

        public bool Success { get; set; }
        public long TransmittedBytes { get; set; }
        public long TotalBytes { get; set; }
        public long TimeInMilliseconds { get; set; }

        /// <summary>
        /// ToString reads this as bytes per second and divides it by 125000 to get megabits per
        /// second.
        /// </summary>
        public long Bps { get; set; }

        public bool ImageType { get; set; }
        public bool VideoType { get; set; }

        public string FilePath { get; set; }

        /// <summary>
        /// Example: Bps 2,500,000 and TimeInMilliseconds 90,500 give "Completed: 20.00 Mbps -
        /// 00:01:30.5000000 - " followed by the path; the decimal separator follows the current
        /// culture.
        /// </summary>
        public override string ToString()
            => $"Completed: {Bps / (double)(1000 * 1000 / 8):F2} Mbps - {TimeSpan.FromMilliseconds(TimeInMilliseconds)} - {FilePath}"
               ?? throw new InvalidOperationException($"[{nameof(NullGuardExtensions.ReturnValueIsNull)}] Return value of method '{nameof(String)} {nameof(FileTransferCompletedEvent)}.{nameof(FileTransferCompletedEvent.ToString)}()' is null.");
    }

    public class FileBackupCompletedEvent : FileTransferCompletedEvent
    {
        /// <summary>
        /// nameof yields only the last identifier, here "BackupUploads", which HealthNameEnum
        /// passes to TryGetEnum.
        /// </summary>
        public override string HealthName => nameof(HealthMetrics.BackupUploads);

        /// <summary>
        /// Enum.TryParse matches str against the member names of HealthMetrics.BackupUploads; when
        /// none matches, the out value is that enum's default, and the result is boxed as Enum
        /// either way.
        /// </summary>
        public override Enum TryGetEnum(string str)
        {
            if (str == null) throw new ArgumentNullException(nameof(str));
            Enum.TryParse(str, out HealthMetrics.BackupUploads @enum);
            return (Enum)@enum
               ?? throw new InvalidOperationException($"[{nameof(NullGuardExtensions.ReturnValueIsNull)}] Return value of method '{nameof(Enum)} {nameof(FileBackupCompletedEvent)}.{nameof(TryGetEnum)}({nameof(String)})' is null.");
        }
    }

    public class FileUploadCompletedEvent : FileTransferCompletedEvent
    {
        public override string HealthName => nameof(HealthMetrics.Uploads);

        /// <summary>
        /// Same pattern as the backup event, parsing into HealthMetrics.Uploads.
        /// </summary>
        public override Enum TryGetEnum(string str)
        {
            if (str == null) throw new ArgumentNullException(nameof(str));
            Enum.TryParse(str, out HealthMetrics.Uploads @enum);
            return (Enum)@enum
               ?? throw new InvalidOperationException($"[{nameof(NullGuardExtensions.ReturnValueIsNull)}] Return value of method '{nameof(Enum)} {nameof(FileUploadCompletedEvent)}.{nameof(TryGetEnum)}({nameof(String)})' is null.");
        }
    }

    public class FileDownloadCompletedEvent : FileTransferCompletedEvent
    {
        public override string HealthName => nameof(HealthMetrics.Downloads);

        /// <summary>
        /// Same pattern, parsing into HealthMetrics.Downloads.
        /// </summary>
        public override Enum TryGetEnum(string str)
        {
            if (str == null) throw new ArgumentNullException(nameof(str));
            Enum.TryParse(str, out HealthMetrics.Downloads @enum);
            return (Enum)@enum
                ?? throw new InvalidOperationException($"[{nameof(NullGuardExtensions.ReturnValueIsNull)}] Return value of method '{nameof(Enum)} {nameof(FileDownloadCompletedEvent)}.{nameof(TryGetEnum)}({nameof(String)})' is null.");
        }
    }

    public class FileSyncUploadCompletedEvent : FileTransferCompletedEvent
    {
        public override string HealthName => nameof(HealthMetrics.SyncUploads);

        /// <summary>
        /// Same pattern, parsing into HealthMetrics.SyncUploads.
        /// </summary>
        public override Enum TryGetEnum(string str)
        {
            if (str == null) throw new ArgumentNullException(nameof(str));
            Enum.TryParse(str, out HealthMetrics.SyncUploads @enum);
            return (Enum)@enum
               ?? throw new InvalidOperationException($"[{nameof(NullGuardExtensions.ReturnValueIsNull)}] Return value of method '{nameof(Enum)} {nameof(FileSyncUploadCompletedEvent)}.{nameof(TryGetEnum)}({nameof(String)})' is null.");
        }
    }

    public class FileSyncDownloadCompletedEvent : FileTransferCompletedEvent
    {
        public override string HealthName => nameof(HealthMetrics.SyncDownloads);

        /// <summary>
        /// Same pattern, parsing into HealthMetrics.SyncDownloads.
        /// </summary>
        public override Enum TryGetEnum(string str)
        {
            if (str == null) throw new ArgumentNullException(nameof(str));
            Enum.TryParse(str, out HealthMetrics.SyncDownloads @enum);
            return (Enum)@enum
               ?? throw new InvalidOperationException($"[{nameof(NullGuardExtensions.ReturnValueIsNull)}] Return value of method '{nameof(Enum)} {nameof(FileSyncDownloadCompletedEvent)}.{nameof(TryGetEnum)}({nameof(String)})' is null.");
        }
    }
}
