/*
 * Reports a watcher setup problem as the affected path plus the schedule error code.
 */
using Amazon.CloudDrive.Database;
using NullGuard;

namespace Amazon.CloudDrive.Services.Schedules
{
    public struct BackupWatcherError
    {
        public string Path { get; [param: AllowNull] set; }
        public ScheduleError ErrorCode { get; set; }
    }
}
