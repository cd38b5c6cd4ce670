using System;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Interface for Clock methods.
    /// </summary>
    public interface IClock
    {
        /// <summary>
        /// Gets the current DateTimeOffset.
        /// </summary>
        DateTimeOffset Now { get; }

        /// <summary>
        /// Gets the current Utc DateTimeOffset.
        /// </summary>
        DateTimeOffset UtcNow { get; }

        /// <summary>
        /// Returns true if the current Clock time is btween 18 PM and 8 AM or optionally Saturday or Sunday
        /// </summary>
        /// <param name="appliesToWeekends">is weekend a valid time?</param>
        /// <returns>Whether or not the current time is non business hours.</returns>
        bool IsNonBusinessHours(bool appliesToWeekends = false);
    }
}
