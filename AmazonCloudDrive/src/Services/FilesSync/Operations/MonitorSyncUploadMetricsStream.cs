using System.Diagnostics;
using System.IO;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// The hashing stream of a sync upload that also reports the upload's bytes, time and rate
    /// (SyncUploads metrics), once, when its content has been read to the end.
    /// </summary>
    public class MonitorSyncUploadMetricsStream : HashStream
    {
        private readonly string _path;
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private long _bytesRead;
        private bool _reported;

        public MonitorSyncUploadMetricsStream(Stream innerStream, string path)
            : base(innerStream)
        {
            _path = path;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            _stopwatch.Start();
            var read = base.Read(buffer, offset, count);
            _bytesRead += read;

            if (!_reported && ((read == 0 && count > 0) || (CanSeek && Position == Length)))
            {
                _reported = true;
                _stopwatch.Stop();
                var milliseconds = _stopwatch.ElapsedMilliseconds;
                App.AddHealthMetric(HealthMetrics.SyncUploads.Bytes, _bytesRead, _path);
                App.AddHealthMetric(HealthMetrics.SyncUploads.TimeInMilliseconds, milliseconds, _path);
                App.AddHealthMetric(HealthMetrics.SyncUploads.Bps, milliseconds > 0 ? _bytesRead * 1000 / milliseconds : _bytesRead, _path);
            }

            return read;
        }
    }
}
