using System.IO;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    /// <summary>
    /// The upload metrics stream of an auto-save (backup) upload: reports BackupUploads metrics.
    /// </summary>
    public class MonitorBackupMetricsStream : MonitorUploadMetricsStream
    {
        public MonitorBackupMetricsStream(Stream innerStream, string path)
            : base(innerStream, path, HealthMetrics.BackupUploads.Bytes, HealthMetrics.BackupUploads.TimeInMilliseconds, HealthMetrics.BackupUploads.Bps)
        {
        }
    }
}
