/*
 * Performance events for transfer start and progress. The start events carry only a file path and
 * have upload and download subtypes. A progress event is a mutable object that a producer updates
 * in place and then publishes by calling ChangeFinished, which pushes that same instance to the
 * observers of Changed; Subscribed reports whether the subject counts any subscribers.
 */
using System;

using Amazon.CloudDrive.Helpers;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class FileTransferStartedEvent : IPerformanceEvent
    {
        public string FilePath { get; set; }
    }

    public class FileUploadStartedEvent : FileTransferStartedEvent
    {
    }

    public class FileDownloadStartedEvent : FileTransferStartedEvent
    {
    }

    public class FileTransferProgressEvent : IPerformanceEvent
    {
        private readonly SubjectLite<FileTransferProgressEvent> _changed;

        public FileTransferProgressEvent()
        {
            _changed = new SubjectLite<FileTransferProgressEvent>();
        }

        public bool Subscribed => _changed.Subscribers > 0;

        /// <summary>
        /// Also true on a fresh instance, where both counts are still zero.
        /// </summary>
        public bool IsCompleted => PositionBytes == TotalBytes;
        public long BytesRead { get; set; }
        public long PositionBytes { get; set; }
        public long TotalBytes { get; set; }
        public long TimeInMilliseconds { get; set; }
        public long Bps { get; set; }
        public string FilePath { get; set; }

        public void ChangeFinished()
        {
            // Pushes this instance itself rather than a snapshot, so set all fields before
            // calling; observers read the values present when they look.
            _changed.OnNext(this);
        }

        [NotNull]
        public IObservable<FileTransferProgressEvent> Changed => _changed;

        /// <summary>
        /// With TotalBytes zero the double division gives NaN or infinity instead of throwing.
        /// </summary>
        public override string ToString()
            => $"Progress: {Bps / (double)(1000 * 1000 / 8):F2} Mbps - {(double)PositionBytes / TotalBytes:P2} - {TimeSpan.FromMilliseconds(TimeInMilliseconds)} - {FilePath}"
               ?? throw new InvalidOperationException($"[{nameof(NullGuardExtensions.ReturnValueIsNull)}] Return value of method '{nameof(String)} {nameof(FileTransferProgressEvent)}.{nameof(FileTransferProgressEvent.ToString)}()' is null.");
    }

    public class FileUploadProgressEvent : FileTransferProgressEvent
    {
    }

    public class FileDownloadProgressEvent : FileTransferProgressEvent
    {
    }
}
