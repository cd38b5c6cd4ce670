/*
 * Measures reads on an ObservableStream, turns them into transfer events, and cancels a
 * CancellableStream that stalls or runs slowly. TransferCompleted and TransferSpeed each build an
 * observable over stream.OnRead, where each read reports its byte count. Because the observable is
 * built with Observable.Create, every subscriber gets its own counters and stopwatches.
 * MonitorTransferMetrics subscribes to both and forwards their events, plus a started event, to
 * App.PerformanceEventService. SlidingReadTimeout pairs an Rx Timeout on OnRead with a
 * TransferSpeed subscription to decide when to call onTimeout, and, like MonitorTransferMetrics,
 * returns the CompositeDisposable its subscriptions are tied to through WithScope.
 */
using System;
using System.Diagnostics;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers.SupportedContentTypes;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Extension methods only; no state is kept between calls, since all counters live inside each
    /// subscription.
    /// </summary>
    public static class ObservableStreamExtensions
    {
        #region Methods

        /// <summary>
        /// Both subscriptions are in place before the started event is published, which happens
        /// synchronously at call time; disposing the result is how the caller stops forwarding
        /// later speed and completed events.
        /// </summary>
        public static IDisposable MonitorTransferMetrics<TStartedEvent, TSpeedEvent, TCompletedEvent>(
            [NotNull] this ObservableStream stream, [NotNull] string pathName)
            where TStartedEvent : FileTransferStartedEvent, new()
            where TSpeedEvent : FileTransferProgressEvent, new()
            where TCompletedEvent : FileTransferCompletedEvent, new()
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (pathName == null) throw new ArgumentNullException(nameof(pathName));

            var disposables = new CompositeDisposable();

            stream.TransferCompleted<TCompletedEvent>(pathName)
                .Subscribe((completed) => App.PerformanceEventService.Publish(completed))
                .WithScope(disposables);

            stream.TransferSpeed<TSpeedEvent>(pathName: pathName)
                .Subscribe((speed) => App.PerformanceEventService.Publish(speed))
                .WithScope(disposables);

            // FilePath is the only field set on the started event.
            var started = new TStartedEvent
            {
                FilePath = pathName
            };
            App.PerformanceEventService.Publish(started);

            return disposables;
        }

        /// <summary>
        /// Times the whole transfer and emits one completed event when OnRead completes; errors
        /// from OnRead are passed straight to the subscriber.
        /// </summary>
        public static IObservable<TCompletedEvent> TransferCompleted<TCompletedEvent>(
            [NotNull] this ObservableStream stream, [NotNull] string pathName)
            where TCompletedEvent : FileTransferCompletedEvent, new()
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (pathName == null) throw new ArgumentNullException(nameof(pathName));

            return Observable.Create<TCompletedEvent>((obs) =>
            {
                // Counters are created inside Create so each subscriber measures independently,
                // and the stopwatch starts at subscription rather than at the first read.
                var bytesRead = 0L;
                var transferStopwatch = Stopwatch.StartNew();
                return stream.OnRead.Subscribe((b) =>
                {
                    // Start resumes rather than resets, so a read arriving after the clock was
                    // stopped at the end of a seekable stream adds its time to the total.
                    if (!transferStopwatch.IsRunning)
                        transferStopwatch.Start();

                    bytesRead += b;

                    // For a seekable stream the clock stops as soon as the last byte is read, so
                    // any delay between that read and the completion of OnRead is not counted.
                    if (stream.CanSeek && stream.Position == stream.Length)
                        transferStopwatch.Stop();
                },
                    obs.OnError,
                    () =>
                    {
                        transferStopwatch.Stop();
                        var totalMilliseconds = transferStopwatch.Elapsed.TotalMilliseconds;
                        // A zero duration would divide by zero below, so in that case no event is
                        // emitted.
                        if (totalMilliseconds == 0)
                            return;

                        // Rate is bytes per millisecond scaled to bytes per second: 500,000 bytes
                        // over 2,000 ms gives 250 bytes/ms and Bps 250,000.
                        var bps = bytesRead / totalMilliseconds;
                        var baseEvent = Convert.ToInt64(bps * 1000d);
                        // Duration is rounded up to whole milliseconds, so 1,234.2 ms is reported
                        // as 1,235.
                        var value = Convert.ToInt64(Math.Ceiling(totalMilliseconds));
                        var isImage = SupportedMimeMapping.IsImageType(pathName) || SupportedMimeMapping.IsImageSidecar(pathName);
                        var isVideo = SupportedMimeMapping.IsVideoType(pathName) || SupportedMimeMapping.IsVideoSidecar(pathName);
                        // A non-seekable stream reports TotalBytes 0 and always counts as
                        // successful; a seekable one succeeds only if Position has reached Length,
                        // so 800 of 1,000 bytes read gives Success false.
                        var totalBytes = stream.CanSeek ? stream.Length : 0;
                        var success = !stream.CanSeek || stream.Position == totalBytes;
                        var completedEvent = new TCompletedEvent
                        {
                            Success = success,
                            TransmittedBytes = bytesRead,
                            TotalBytes = totalBytes,
                            TimeInMilliseconds = value,
                            Bps = baseEvent,
                            ImageType = isImage,
                            VideoType = isVideo,
                            FilePath = pathName
                        };
                        obs.OnNext(completedEvent);
                    });
            });
        }

        /// <summary>
        /// Emits one progress event per sampling window (one second by default) while reads
        /// continue, then a final event when OnRead completes; pathName may be null and is copied
        /// to FilePath as is.
        /// </summary>
        public static IObservable<TSpeedEvent> TransferSpeed<TSpeedEvent>([NotNull] this ObservableStream stream,
            TimeSpan? duration = null, string pathName = null)
            where TSpeedEvent : FileTransferProgressEvent, new()
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            duration = duration.GetValueOrDefault(TimeSpan.FromSeconds(1));

            return Observable.Create<TSpeedEvent>((obs) =>
            {
                var bytesRead = 0L;
                var totalBytesRead = 0L;
                var speedStopwatch = Stopwatch.StartNew();
                var transferStopwatch = Stopwatch.StartNew();
                // One event instance is created per subscription and mutated before each OnNext,
                // so every emission hands out the same object, and a subscriber that keeps it will
                // see later values.
                TSpeedEvent speedEvent = new TSpeedEvent()
                {
                    FilePath = pathName
                };
                return stream.OnRead.Subscribe((b) =>
                {
                    if (!speedStopwatch.IsRunning)
                        speedStopwatch.Start();
                    if (!transferStopwatch.IsRunning)
                        transferStopwatch.Start();

                    // PositionBytes comes from Position when the stream can seek, and otherwise
                    // from the running sum of read sizes.
                    if (stream.CanSeek)
                        totalBytesRead = stream.Position;
                    else
                        totalBytesRead += b;

                    bytesRead += b;

                    // Zero-byte reads still update the counters above but never trigger a sample.
                    if (b <= 0)
                        return;

                    // The rate uses the real elapsed window, which can exceed duration because the
                    // check only runs on a read: 300,000 bytes over 1,200 ms gives Bps 250,000.
                    if (speedStopwatch.Elapsed >= duration)
                    {
                        var milliseconds = speedStopwatch.Elapsed.TotalMilliseconds;
                        if (milliseconds == 0)
                            return;

                        var bps = bytesRead / milliseconds;
                        var baseEvent = Convert.ToInt64(bps * 1000d);
                        var totalBytes = stream.CanSeek ? stream.Length : 0;
                        speedEvent.Bps = baseEvent;
                        speedEvent.BytesRead = bytesRead;
                        speedEvent.PositionBytes = totalBytesRead;
                        speedEvent.TotalBytes = totalBytes;
                        // TimeInMilliseconds is the time since subscription began, while Bps and
                        // BytesRead cover only the current window.
                        speedEvent.TimeInMilliseconds = transferStopwatch.ElapsedMilliseconds;
                        speedEvent.ChangeFinished();
                        obs.OnNext(speedEvent);
                        // Resetting the window counter and clock makes the next sample start from
                        // zero.
                        bytesRead = 0;
                        speedStopwatch.Restart();
                    }
                },
                    obs.OnError,
                    () =>
                    {
                        transferStopwatch.Stop();
                        speedStopwatch.Stop();

                        // The final event covers only bytes read since the last sample; if no time
                        // has passed in that window, nothing more is emitted.
                        var milliseconds = speedStopwatch.Elapsed.TotalMilliseconds;
                        if (milliseconds == 0)
                            return;

                        var bps = bytesRead / milliseconds;
                        var lastBaseEvent = Convert.ToInt64(bps * 1000d);
                        var lastTotalBytes = stream.CanSeek ? stream.Length : 0;
                        speedEvent.Bps = lastBaseEvent;
                        speedEvent.BytesRead = bytesRead;
                        speedEvent.PositionBytes = totalBytesRead;
                        speedEvent.TotalBytes = lastTotalBytes;
                        speedEvent.TimeInMilliseconds = transferStopwatch.ElapsedMilliseconds;
                        speedEvent.ChangeFinished();
                        obs.OnNext(speedEvent);
                        bytesRead = 0;
                        obs.OnCompleted();
                    });
            });
        }

        /// <summary>
        /// By default onTimeout calls s.Cancel. It fires when no read arrives within
        /// timeoutDuration, or when the sampled rate stays below minBytesPerSecond for
        /// maxConsecutiveSlowTransferEvents samples in a row.
        /// </summary>
        public static IDisposable SlidingReadTimeout([NotNull] this CancellableStream stream,
            TimeSpan timeoutDuration, long minBytesPerSecond = 500, int maxConsecutiveSlowTransferEvents = 5,
            Action<CancellableStream, ObservableStreamTimeoutReason> onTimeout = null,
            IScheduler scheduler = null)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            onTimeout = onTimeout ?? ((s, r) => s.Cancel());
            var disposables = new CompositeDisposable();
            // The counter starts at 1, so with the default of 5 the fifth consecutive slow sample
            // fires onTimeout: samples one to four raise it from 1 to 5, and the fifth finds 5 >=
            // 5. The counter is not reset when onTimeout fires, so each further slow sample fires
            // it again until a fast one sets it back to 1.
            var consecutiveSlowUploadEvents = 1;
            // Timeout raises TimeoutException when the gap between reads exceeds timeoutDuration,
            // with the timer running on the given scheduler or DefaultScheduler.
            stream.OnRead.Timeout(timeoutDuration, scheduler ?? DefaultScheduler.Instance)
                .SubscribeOnError((e) =>
                {
                    // Errors other than TimeoutException are ignored here.
                    if (e is TimeoutException)
                    {
                        // A seekable stream already at its end counts as finished, so a quiet
                        // period after the last read is not treated as a timeout.
                        if (stream.CanSeek)
                            if (stream.Length == stream.Position)
                                return;
                        onTimeout(stream, ObservableStreamTimeoutReason.ReadTimeout);
                    }
                })
                .WithScope(disposables);
            // Rate checks use TransferSpeed's default one-second window, and samples flagged
            // IsCompleted are skipped.
            stream.TransferSpeed<FileTransferProgressEvent>()
                .Subscribe((speed) =>
                {
                    if (speed.IsCompleted)
                        return;
                    if (speed.Bps < minBytesPerSecond)
                    {
                        if (consecutiveSlowUploadEvents >= maxConsecutiveSlowTransferEvents)
                        {
                            onTimeout(stream, ObservableStreamTimeoutReason.SlowConnection);
                        }
                        else
                        {
                            consecutiveSlowUploadEvents++;
                        }
                    }
                    else
                    {
                        consecutiveSlowUploadEvents = 1;
                    }
                })
                .WithScope(disposables);
            return disposables;
        }

        #endregion
    }
}
