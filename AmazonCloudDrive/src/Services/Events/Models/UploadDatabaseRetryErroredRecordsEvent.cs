/*
 * Upload database change event that also names a schedule, exposed through
 * ITransferDatabaseRetryErroredRecordsEvent. Both source and scheduleId must be non-null, and
 * ScheduleId cannot change after construction.
 */
using System;
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class UploadDatabaseRetryErroredRecordsEvent : UploadDatabaseChangeEvent, ITransferDatabaseRetryErroredRecordsEvent
    {
        public UploadDatabaseRetryErroredRecordsEvent(ITransferDatabase source, string scheduleId) : base(source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (scheduleId == null) throw new ArgumentNullException(nameof(scheduleId));

            ScheduleId = scheduleId;
        }

        public string ScheduleId { get; }
    }
}
