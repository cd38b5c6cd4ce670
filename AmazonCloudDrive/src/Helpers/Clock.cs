using System;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// The system clock.
    /// </summary>
    public class Clock : IClock
    {
        public DateTimeOffset Now => DateTimeOffset.Now;

        public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;

        /// <summary>
        /// From 6 PM to 8 AM local time, or all Saturday and Sunday when appliesToWeekends.
        /// </summary>
        public bool IsNonBusinessHours(bool appliesToWeekends = false)
        {
            var now = Now;
            if (appliesToWeekends && (now.DayOfWeek == DayOfWeek.Saturday || now.DayOfWeek == DayOfWeek.Sunday))
            {
                return true;
            }

            return now.Hour >= 18 || now.Hour < 8;
        }
    }
}
