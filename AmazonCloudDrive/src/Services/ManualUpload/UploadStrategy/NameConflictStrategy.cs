using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.Weblab;

#nullable enable

namespace Amazon.CloudDrive.Services.ManualUpload.UploadStrategy
{
    /// <summary>
    /// Chooses how an upload handles a name that already exists at the destination.
    /// </summary>
    public class NameConflictStrategy : IConflictStrategy
    {
        private readonly ISchedulesManager _schedulesManager;
        private readonly IWeblabManager _weblabManager;
        public NameConflictStrategy(ISchedulesManager schedulesManager, IWeblabManager weblabManager)
        {
            if (schedulesManager is null)
            {
                throw new ArgumentNullException(nameof(schedulesManager));
            }

            if (weblabManager is null)
            {
                throw new ArgumentNullException(nameof(weblabManager));
            }

            _schedulesManager = schedulesManager;
            _weblabManager = weblabManager;
        }

        /// <summary>
        /// Determines the conflict resolution strategy to be used for the specified record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="destinationNodeId">The destination node identifier.</param>
        /// <returns>A Task&lt;ConflictResolution&gt; representing the asynchronous operation.</returns>
        public async Task<ConflictResolution> GetConflictResolution(UploadRecord record, string? destinationNodeId = null)
        {
            if (record is null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            // Destination NodeId defined, check if we are retrying due to name conflict
            if (record.RetryReason == RetryReason.NameConflictReplace && destinationNodeId != null)
            {
                return ConflictResolution.Replace;
            }
            // Check if we are retrying due to name conflict
            if (record.RetryReason == RetryReason.NameConflictSaveAsNew)
            {
                return ConflictResolution.SaveAsNew;
            }
            // Check conflictresolution from schedule
            var schedulePolicy = await GetScheduleConflictResolution(record.ScheduleId).ConfigureAwait(false);

            // Replace and Ignore apply only when a node already exists at the destination;
            // otherwise the method falls through to None.
            if (schedulePolicy == ConflictResolution.Replace && destinationNodeId != null)
            {
                return ConflictResolution.Replace;
            }
            if (schedulePolicy == ConflictResolution.Ignore && destinationNodeId != null)
            {
                // File already exist at destination, ignore it
                App.AddHealthMetricWithPivot(HealthMetrics.NameConflictError.Precheck, ConflictResolution.Ignore);
                return ConflictResolution.Ignore;
            }
            // SaveAsNew is returned whether or not a clash exists, but the clash metric is
            // recorded only when a destination node exists.
            if (schedulePolicy == ConflictResolution.SaveAsNew)
            {
                // Record metric if name exist at destination, otherwise do not consider it a name conflict
                if (destinationNodeId != null)
                {
                    App.AddHealthMetricWithPivot(HealthMetrics.NameConflictError.Precheck, ConflictResolution.SaveAsNew);
                }
                return ConflictResolution.SaveAsNew;
            }
            // None means no resolution applies, either because there is no destination node or
            // because the schedule sets no policy.
            return ConflictResolution.None;
        }

        /// <summary>
        /// Gets the schedule conflict resolution.
        /// </summary>
        /// <param name="scheduleId">The schedule identifier.</param>
        /// <returns>A Task&lt;ConflictResolution&gt; representing the asynchronous operation.</returns>
        [SuppressMessage("ReSharper", "MethodOverloadWithOptionalParameter", Justification = "Using two methods makes intellisense show description of parameter from last accessed method")]
        public async Task<ConflictResolution> GetScheduleConflictResolution(string scheduleId)
        {
            if (scheduleId is null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // A missing schedule, or one with no policy, yields None.
            var schedule = _schedulesManager.GetScheduleRecordById(scheduleId);
            return schedule?.ConflictResolution ?? ConflictResolution.None;
        }
    }
}
