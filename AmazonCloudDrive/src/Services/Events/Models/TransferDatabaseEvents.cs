/*
 * Download-side events that all derive from DownloadDatabaseChangeEvent, itself a
 * TransferDatabaseRequerySuggestedEvent, so each carries the transfer database that raised it in
 * Source. The subclasses add no data, and handlers tell clear, cancel-pending, retry and reset
 * apart by type. Every constructor rejects a null source.
 */
using System;
using Amazon.CloudDrive.Database;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class DownloadDatabaseChangeEvent : TransferDatabaseRequerySuggestedEvent
    {
        public DownloadDatabaseChangeEvent([NotNull] ITransferDatabase source)
            : base(source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
        }
    }

    public class DownloadDatabaseClearCompletedEvent : DownloadDatabaseChangeEvent
    {
        public DownloadDatabaseClearCompletedEvent([NotNull] ITransferDatabase source)
            : base(source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
        }
    }

    public class DownloadDatabaseCancelPendingEvent : DownloadDatabaseChangeEvent
    {
        public DownloadDatabaseCancelPendingEvent([NotNull] ITransferDatabase source)
            : base(source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
        }
    }

    /// <summary>
    /// Also implements ITransferDatabaseRetryErroredRecordsEvent, so it matches both
    /// download-change handlers and handlers keyed on that interface.
    /// </summary>
    public class DownloadDatabaseRetryErroredRecordsEvent : DownloadDatabaseChangeEvent, ITransferDatabaseRetryErroredRecordsEvent
    {
        public DownloadDatabaseRetryErroredRecordsEvent([NotNull] ITransferDatabase source)
            : base(source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
        }
    }

    public class DownloadDatabaseResetProcessingEvent : DownloadDatabaseChangeEvent
    {
        public DownloadDatabaseResetProcessingEvent([NotNull] ITransferDatabase source)
            : base(source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
        }
    }
}
