/*
 * Immutable value that pairs a schedule change kind with the id of the schedule it concerns; the
 * id defaults to the literal "ManualUpload" when omitted.
 */
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics.Xray.Models;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer
{
    public struct BackupStateChange
    {
        public BackupStateChange(ScheduleChangeType changeType, string scheduleId = "ManualUpload")
        {
            ChangeType = changeType;
            ScheduleId = scheduleId;
        }

        public ScheduleChangeType ChangeType { get; }
        public string ScheduleId { get; }
    }
}
