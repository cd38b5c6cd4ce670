/*
 * Wraps the upload stream in the hashing stream and counts the bytes and time of its reads, then
 * reports three health metrics for the path once the content has been read to the end. The public
 * constructor uses the Uploads metrics, and the protected one lets a subclass supply its own
 * bytes, time and rate metrics.
 */
using System;
using System.Diagnostics;
using System.IO;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    /// <summary>
    /// The hashing stream of a manual upload that also reports the upload's bytes, time and rate
    /// (Uploads metrics), once, when its content has been read to the end.
    /// </summary>
    public class MonitorUploadMetricsStream : HashStream
    {
        private readonly string _path;
        private readonly Enum _bytes, _time, _bps;
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private long _bytesRead;
        private bool _reported;

        public MonitorUploadMetricsStream(Stream innerStream, string path)
            : this(innerStream, path, HealthMetrics.Uploads.Bytes, HealthMetrics.Uploads.TimeInMilliseconds, HealthMetrics.Uploads.Bps)
        {
        }

        protected MonitorUploadMetricsStream(Stream innerStream, string path, Enum bytes, Enum time, Enum bps)
            : base(innerStream)
        {
            _path = path;
            _bytes = bytes;
            _time = time;
            _bps = bps;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // The stopwatch starts on each read and stops only at the report, so the time runs
            // from the first read to the end, including gaps between reads.
            _stopwatch.Start();
            var read = base.Read(buffer, offset, count);
            _bytesRead += read;

            // The end is a zero-byte read for a non-empty request or, on a seekable stream,
            // reaching Length, so a reader that stops exactly at the end still reports; _reported
            // keeps it to once.
            if (!_reported && ((read == 0 && count > 0) || (CanSeek && Position == Length)))
            {
                _reported = true;
                _stopwatch.Stop();
                var milliseconds = _stopwatch.ElapsedMilliseconds;
                App.AddHealthMetric(_bytes, _bytesRead, _path);
                App.AddHealthMetric(_time, milliseconds, _path);
                // The rate is bytes per second: 5,000,000 bytes in 2,500 ms gives 2,000,000; under
                // 1 ms the byte count is used so there is no division by zero.
                App.AddHealthMetric(_bps, milliseconds > 0 ? _bytesRead * 1000 / milliseconds : _bytesRead, _path);
            }

            return read;
        }
    }
}
