/*
 * Event naming a schedule and the ids of its deleted upload records. Both must be non-null, and
 * the id sequence is stored as given without being enumerated, so it may be empty or deferred.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Services.Schedules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class DeletedUploadRecordsEvent : ICloudDriveEvent
    {
        public DeletedUploadRecordsEvent(
            [NotNull] string scheduleId,
            [NotNull] IEnumerable<long> ids)
        {
            ScheduleId = scheduleId ?? throw new ArgumentNullException(nameof(scheduleId));
            Ids = ids ?? throw new ArgumentNullException(nameof(ids));
        }

        [NotNull]
        public string ScheduleId { get; }
        [NotNull]
        public IEnumerable<long> Ids { get; }
    }
}
