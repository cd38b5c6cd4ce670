using System;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// The time stamps the database records carry: UTC, to the millisecond (what survives the
    /// round trip through the database).
    /// </summary>
    public static class TimestampHelper
    {
        public static DateTimeOffset UtcNow()
        {
            var now = DateTimeOffset.UtcNow;
            return new DateTimeOffset(now.Ticks - now.Ticks % TimeSpan.TicksPerMillisecond, TimeSpan.Zero);
        }
    }
}
