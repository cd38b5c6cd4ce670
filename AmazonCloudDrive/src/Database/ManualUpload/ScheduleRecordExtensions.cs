/*
 * Works out when an upload found for a schedule should go out, based on the schedule's interval
 * text and creation date.
 */
using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Intervals;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    public static class ScheduleRecordExtensions
    {
        [CanBeNull]
        public static DateTimeOffset? GetNextUploadTime(this IScheduleRecord record, DateTimeOffset uploadDiscoveryTime)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            var intervalExpressionParsed = IntervalExpression.TryParse(record.Interval, out IntervalExpression expression);
            if (!intervalExpressionParsed)
            {
                //default to immediate interval expression if parsing fails (similar to the backup UI)
                return uploadDiscoveryTime;
            }

            if (expression != null && expression.Equals(IntervalOptionEnumExtensions.ImmediateIntervalExpression))
            {
                //no specific interval expected, schedule imemdiately
                return default;
            }

            return expression.GetNextAfter(record.CreatedDate, uploadDiscoveryTime);
        }                
    }
}
