using System;
using Amazon.CloudDrive.Intervals;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// Maps the backup interval options to the interval expressions stored with a schedule, and the
    /// increments read back from an expression to the options.
    /// </summary>
    public static class IntervalOptionEnumExtensions
    {
        /// <summary>Every field "*": no wait, files are uploaded as soon as they are found.</summary>
        public static IntervalExpression ImmediateIntervalExpression => new IntervalExpression();

        /// <summary>A year increment of 100 is read back as Never.</summary>
        public static IntervalExpression NeverIntervalExpression => new IntervalExpression(year: "0/100");

        public static IntervalOption MinutelyIncrementValueToIntervalOption(this int minutes)
        {
            switch (minutes)
            {
                case 5: return IntervalOption.FiveMinutes;
                case 10: return IntervalOption.TenMinutes;
                case 30: return IntervalOption.ThirtyMinutes;
                case 60: return IntervalOption.OneHour;
                default: return IntervalOption.Immediate;
            }
        }

        public static IntervalOption HourlyIncrementValueToIntervalOption(this int hours)
        {
            switch (hours)
            {
                case 1: return IntervalOption.OneHour;
                case 3: return IntervalOption.ThreeHours;
                case 6: return IntervalOption.SixHours;
                case 24: return IntervalOption.OneDay;
                default: return IntervalOption.Immediate;
            }
        }

        /// <summary>
        /// The expression of an option; the daily and weekly ones run at the given time (and day).
        /// </summary>
        public static IntervalExpression ToIntervalExpression(this IntervalOption option, DateTimeOffset time, DayOfWeek day)
        {
            switch (option)
            {
                case IntervalOption.Immediate: return ImmediateIntervalExpression;
                case IntervalOption.FiveMinutes: return IntervalExpression.CreateMinuteTrigger(0, 5);
                case IntervalOption.TenMinutes: return IntervalExpression.CreateMinuteTrigger(0, 10);
                case IntervalOption.ThirtyMinutes: return IntervalExpression.CreateMinuteTrigger(0, 30);
                case IntervalOption.OneHour: return IntervalExpression.CreateHourTrigger(0, 1);
                case IntervalOption.ThreeHours: return IntervalExpression.CreateHourTrigger(0, 3);
                case IntervalOption.SixHours: return IntervalExpression.CreateHourTrigger(0, 6);
                case IntervalOption.OneDay: return IntervalExpression.CreateDailyTrigger(time.Minute, time.Hour);
                case IntervalOption.OneWeek: return IntervalExpression.CreateWeeklyTrigger(time.Minute, time.Hour, day);
                case IntervalOption.Never: return NeverIntervalExpression;
                default: throw new ArgumentOutOfRangeException(nameof(option), option, null);
            }
        }
    }
}
