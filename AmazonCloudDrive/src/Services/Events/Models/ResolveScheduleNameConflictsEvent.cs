/*
 * Event naming a schedule and a conflict count. The schedule id must be non-null, while the count
 * is stored as given, so zero or negative values pass through unchanged.
 */
using System;
using Amazon.CloudDrive.Services.Schedules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class ResolveScheduleNameConflictsEvent : ICloudDriveEvent
    {
        public ResolveScheduleNameConflictsEvent(
            [NotNull] string scheduleId,
            int countOfConflicts)
        {
            ScheduleId = scheduleId ?? throw new ArgumentNullException(nameof(scheduleId));
            CountOfConflicts = countOfConflicts;
        }

        [NotNull]
        public string ScheduleId { get; }
        public int CountOfConflicts { get; }
    }
}
