using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Intervals;
using Amazon.CloudDrive.Resources;
// [nullguard] Auto inserted

namespace Amazon.CloudDrive.Helpers {
    public static class DateTimeExtensions{
        #nullable disable

        /// <summary>
        /// Converts DateTimeOffset to UTC epoch time.
        /// </summary>
        /// <param name="dt">The DateTimeOffset to convert.</param>
        /// <returns></returns>
        public static long ToUnixTime(this DateTimeOffset dt)
        {
            // Only the difference is used, so the offset of dt doesn't matter; the result is
            // milliseconds since the epoch in UTC. Fractional milliseconds are rounded by
            // Convert.ToInt64 rather than truncated.
            var baseTime = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
            return Convert.ToInt64((dt - baseTime).TotalMilliseconds);
        }

        /// <summary>
        /// Compares two DateTimeOffsets to a resolution of seconds.
        /// </summary>
        /// <param name="dt1">   </param>
        /// <param name="dt2">   </param>
        /// <returns></returns>
        public static bool EqualToSeconds(this DateTimeOffset dt1, DateTimeOffset dt2)
        {
            // Each value has its millisecond part removed before comparing, so 12:00:05.100 and
            // 12:00:05.900 count as equal. Ticks below one millisecond are not removed, so any
            // leftover sub-millisecond part makes the result false.
            return Math.Abs((dt1.AddMilliseconds(-dt1.Millisecond) - dt2.AddMilliseconds(-dt2.Millisecond)).TotalSeconds) < double.Epsilon;
        }

        /// <summary>
        /// Checks run from the largest unit down, and the first nonzero unit wins; for example 2
        /// days 5 hours gives the many-days text with 2. Times older than 7 days switch to a date,
        /// and the year is added once the age reaches 365 days. A future dt gives a negative span
        /// that matches no branch, so it falls through to the one-second text, as does an age under
        /// one second.
        /// </summary>
        public static string ToAgoShortString(this DateTimeOffset dt){
            TimeSpan len;

            try{
                len = TimestampHelper.UtcNow() - dt;

                if (len.Days >= 365) return dt.ToString("MMM d yyyy");
                if (len.Days > 7) return dt.ToString("MMM d");
                if (len.Days == 1) return Strings.clouddrive_desktop_datetimeago_oneday;
                if (len.Days > 0) return string.Format(Strings.clouddrive_desktop_datetimeago_manydays, len.Days);
                if (len.Hours == 1) return Strings.clouddrive_desktop_datetimeago_onehour;
                if (len.Hours > 0) return string.Format(Strings.clouddrive_desktop_datetimeago_manyhours, len.Hours);
                if (len.Minutes == 1) return Strings.clouddrive_desktop_datetimeago_onemin;
                if (len.Minutes > 0) return string.Format(Strings.clouddrive_desktop_datetimeago_manymins, len.Minutes);
                if (len.Seconds == 1) return Strings.clouddrive_desktop_datetimeago_onesec;
                if (len.Seconds > 0) return string.Format(Strings.clouddrive_desktop_datetimeago_manysecs, len.Seconds);
            }
            catch (Exception e){
                // Any exception gives an empty string instead of propagating.
                return string.Empty;
            }

            return Strings.clouddrive_desktop_datetimeago_onesec ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Helpers.DateTimeExtensions::ToAgoShortString(System.DateTimeOffset)' is null."); // just belts and suspenders
        }

        /// <summary>
        /// Convert a remaining time span to short string. This short string is largest time span
        /// in days, hours, minutes or seconds. For time spans longer than a year, the returned string
        /// is a formatted date string from now plus the delta.
        /// </summary>
        /// <param name="delta">The time delta.</param>
        /// <returns>Short string.</returns>
        public static string ToRemainingShortString(this TimeSpan delta)
        {
            // The date is only used for spans over 7 days. It is taken as UTC, so the day shown
            // can differ from local time near midnight.
            DateTimeOffset dt = TimestampHelper.UtcNow() + delta;

            // This uses the same unit order as ToAgoShortString. A zero or negative delta matches
            // no branch and returns the one-second text.
            if (delta.Days >= 365) return dt.ToString("MMM d yyyy");
            if (delta.Days > 7) return dt.ToString("MMM d");
            if (delta.Days == 1) return Strings.clouddrive_desktop_datetimeleft_oneday;
            if (delta.Days > 0) return string.Format(Strings.clouddrive_desktop_datetimeleft_manydays, delta.Days);
            if (delta.Hours == 1) return Strings.clouddrive_desktop_datetimeleft_onehour;
            if (delta.Hours > 0) return string.Format(Strings.clouddrive_desktop_datetimeleft_manyhours, delta.Hours);
            if (delta.Minutes == 1) return Strings.clouddrive_desktop_datetimeleft_onemin;
            if (delta.Minutes > 0) return string.Format(Strings.clouddrive_desktop_datetimeleft_manymins, delta.Minutes);
            if (delta.Seconds == 1) return Strings.clouddrive_desktop_datetimeleft_onesec;
            if (delta.Seconds > 0) return string.Format(Strings.clouddrive_desktop_datetimeleft_manysecs, delta.Seconds);
            return Strings.clouddrive_desktop_datetimeleft_onesec ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Helpers.DateTimeExtensions::ToRemainingShortString(System.TimeSpan)' is null."); // just belts and suspenders
        }

        /// <summary>
        /// Rounds the given DateTimeOffset down to a round figure given the TimeSpan interval.
        /// Useful for grouping string formats etc. into a certain interval (months, days, hours, etc)
        /// </summary>
        /// <param name="dateTimeOffset">Date time offset to round</param>
        /// <param name="interval">      Interval size to round down to.</param>
        /// <returns></returns>
        public static DateTimeOffset Floor(this DateTimeOffset dateTimeOffset, TimeSpan interval)
        {
            // The remainder is taken on the clock ticks, ignoring the offset, so rounding lines up
            // with the local clock of the value. A zero interval throws DivideByZeroException.
            // Intervals such as months don't divide evenly, so results are only whole for fixed
            // units like days or hours.
            long number = dateTimeOffset.Ticks % interval.Ticks;
            return dateTimeOffset.AddTicks(-number);
        }

        /// <summary>
        /// Rounds the given DateTimeOffset up to a round figure given the TimeSpan interval.
        /// Useful for grouping string formats etc. into a certain interval (months, days, hours, etc)
        /// </summary>
        /// <param name="dateTimeOffset">Date time offset to round</param>
        /// <param name="interval">      Interval size to round up to.</param>
        /// <returns></returns>
        public static DateTimeOffset Ceil(this DateTimeOffset dateTimeOffset, TimeSpan interval)
        {
            long number = dateTimeOffset.Ticks % interval.Ticks;
            // A value already on a boundary has remainder zero, so it still moves up by one full
            // interval. For example, 10:00 with a one-hour interval gives 11:00.
            return dateTimeOffset.AddTicks(interval.Ticks - number);
        }

        /// <summary>
        /// Runs a given action after a certain delay if the token hasn't been cancelled.
        /// </summary>
        /// <param name="elapsedTime">The amount of time to delay before running the action.    </param>
        /// <param name="action">     The action to run after the delay.                          </param>
        /// <param name="token">      The token that when cancelled, cancels the operation.       </param>
        public static async Task DelayedRun(this DateTimeOffset elapsedTime, Action action, CancellationToken token){
            // A time already past skips the wait and runs the action at once.
            if (action == null) throw new ArgumentNullException(nameof(action), "[NullGuard] action is null.");
            try {
                var delay = elapsedTime - DateTimeOffset.Now;

                if (delay.TotalMilliseconds > 0)
                {
                    // Task.Delay throws if the span exceeds about 49.7 days, the maximum allowed
                    // for the delay.
                    await Task.Delay(delay, token).ConfigureAwait(false);
                }
            }
            finally {
                // Running this in finally means the action also runs if the delay throws for a
                // reason other than cancellation; the exception then still propagates after the
                // action. On cancellation the action is skipped and TaskCanceledException
                // propagates.
                if (!token.IsCancellationRequested)
                {
                    action();
                }
            }
        }

        /// <summary>
        /// Detects if two <see cref="DateTimeOffset"/> instances are on the same calendar day, without considering time.
        /// </summary>
        /// <param name="left"> </param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool IsSameDay(this DateTimeOffset left, DateTimeOffset right)
        {
            // Compares the calendar fields as each value shows them, without converting offsets,
            // so two values for the same instant in different zones can land on different days.
            return left.Day == right.Day
                   && left.Month == right.Month
                   && left.Year == right.Year;
        }

        /// <summary>
        /// Detects if a given <see cref="DateTimeOffset"/> is within a range of <see cref="DateTimeOffset"/> values.
        /// </summary>
        /// <param name="left"> The reference value to test.                              </param>
        /// <param name="range">The range of <see cref="DateTimeOffset"/> values to test.</param>
        /// <returns>Whether or not the value is within the range.                        </returns>
        public static bool IsWithinRange(this DateTimeOffset left, Intervals.Range<DateTimeOffset> range)
        {
            if (range == null) throw new ArgumentNullException(nameof(range), "[NullGuard] range is null.");
            return range.IsWithinRange(left);
        }
    }
}
