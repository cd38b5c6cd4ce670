/*
 * Transfer lifecycle events arranged along two axes: a base class per phase (started, enumerating,
 * stopped, canceled) and a marker interface per queue (upload, download, sync). Each concrete
 * event pairs one phase with one queue interface, so a handler can filter by phase, by queue, or
 * both. Schedule events add a schedule id, and the suspended event reuses the canceled base so it
 * also carries remaining counts and bytes. AccountStateEvent stands apart and holds a settable
 * account state.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Services.Schedules;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class TransferStoppedEvent : ICloudDriveEvent
    {
        public bool ErrorOccured { get; set; }

        public int RemainingCount { get; set; }

        public bool Canceled { get; set; }
    }

    /// <summary>
    /// Counts as an upload-queue event, like UploadStoppedEvent.
    /// </summary>
    public class ScheduleStoppedEvent : TransferStoppedEvent, IUploadQueueEvent
    {
    }

    public class SyncStoppedEvent : TransferStoppedEvent, ISyncQueueEvent
    {
    }

    public class UploadStoppedEvent : TransferStoppedEvent, IUploadQueueEvent
    {
    }

    public class DownloadStoppedEvent : TransferStoppedEvent, IDownloadQueueEvent
    {
    }

    public class TransferCanceledEvent : ICloudDriveEvent
    {
        public int RemainingCount { get; set; }
        public long RemainingBytes { get; set; }
    }

    public class UploadCanceledEvent : TransferCanceledEvent, IUploadQueueEvent
    {
    }

    public class DownloadCanceledEvent : TransferCanceledEvent, IDownloadQueueEvent
    {
    }

    public class TransferStartedEvent : ICloudDriveEvent
    {
    }

    public class SyncStartEvent : TransferStartedEvent, ISyncQueueEvent
    {
    }

    public class DownloadStartEvent : TransferStartedEvent, IDownloadQueueEvent
    {
    }

    public class UploadStartEvent : TransferStartedEvent, IUploadQueueEvent
    {
    }

    public class TransferEnumeratingEvent : ICloudDriveEvent
    {
    }

    public class DownloadEnumeratingStartEvent : TransferEnumeratingEvent, IDownloadQueueEvent
    {
    }

    public class DownloadEnumeratingEndEvent : TransferEnumeratingEvent, IDownloadQueueEvent
    {
    }

    public class UploadEnumeratingStartEvent : TransferEnumeratingEvent, IUploadQueueEvent
    {
    }

    public class UploadEnumeratingEndEvent : TransferEnumeratingEvent, IUploadQueueEvent
    {
    }

    public class ScheduleEnumeratingEvent : TransferEnumeratingEvent, IUploadQueueEvent
    {
        public string ScheduleId { get; set; }
    }

    /// <summary>
    /// Falls under the enumerating phase and the upload queue, carrying a scan request instead of a
    /// schedule id.
    /// </summary>
    public class ScheduleBackupRequestQueueEvent : TransferEnumeratingEvent, IUploadQueueEvent
    {
        public BackupScanRequest ScanRequest { get; set; }
    }

    /// <summary>
    /// Implements none of the queue interfaces, unlike the schedule events around it.
    /// </summary>
    public class RefreshScheduleLastEnumerationTimeEvent : ICloudDriveEvent
    {
        public string ScheduleId { get; set; }
    }

    public class ScheduleEnumeratingStartEvent : ScheduleEnumeratingEvent
    {
    }

    public class ScheduleEnumeratingEndEvent : ScheduleEnumeratingEvent
    {
    }

    /// <summary>
    /// Inherits RemainingCount and RemainingBytes from the canceled event and adds the schedule it
    /// belongs to.
    /// </summary>
    public class ScheduleSuspendedEvent : TransferCanceledEvent, IUploadQueueEvent
    {
        public string ScheduleId { get; set; }
    }

    public class AccountStateEvent : ICloudDriveEvent
    {
        public AccountState State { get; set; }

        public AccountStateEvent(AccountState state)
        {
            State = state;
        }
    }
}
