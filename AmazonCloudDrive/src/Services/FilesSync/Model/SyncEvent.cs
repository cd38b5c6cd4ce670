using System;

namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    /// <summary>
    /// What set a sync pass going for one item: where the change came from and what kind it was.
    /// The rules and the resolver decide on these.
    /// </summary>
    public class SyncEvent
    {
        public EventSource EventSource { get; set; }

        public ChangeType ChangeType { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public override string ToString() => $"{ChangeType} (received from {EventSource})";
    }
}
