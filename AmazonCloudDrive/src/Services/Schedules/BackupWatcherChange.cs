/*
 * Carries one detected backup change: the local path, whether it is a file or folder, and its
 * schedule record.
 */
using Amazon.CloudDrive.Database.ManualUpload;
using NullGuard;

namespace Amazon.CloudDrive.Services.Schedules {
    public class BackupWatcherChange {
        public string FileSystemPath { get; [param: AllowNull] set; }
        public TargetType TargetType { get; set; }
        public IScheduleRecord BackupRecord { get; [param: AllowNull] set; }
    }
}
