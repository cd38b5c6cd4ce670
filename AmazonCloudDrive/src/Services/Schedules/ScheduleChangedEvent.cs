/*
 * Event raised through the cloud drive event system to describe a change to a backup schedule,
 * pairing the schedule record with the kind of change.
 */
using System;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.Events;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Schedules {
    public class ScheduleChangedEvent : ICloudDriveEvent {
        /// <summary>
        /// Throws ArgumentNullException when record is null, so Record is set on every constructed
        /// event.
        /// </summary>
        public ScheduleChangedEvent(IScheduleRecord record, ScheduleChangeType changeType) {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            Record = record;
            ScheduleChangeType = changeType;
        }

        [CanBeNull] public IScheduleRecord Record { get; }

        public ScheduleChangeType ScheduleChangeType { get; }
    }
}
