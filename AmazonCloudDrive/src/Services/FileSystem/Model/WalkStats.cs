/*
 * Running totals of discovered and persisted items from a walk, updated under one lock so
 * concurrent adds do not lose increments.
 */
using System;

namespace Amazon.CloudDrive.Services.FileSystem.Model
{
    public class WalkStats
    {
        private readonly object _statsUpdateLock = new object();
        public long DiscoveredCount { get; private set; }
        public long PersistedCount { get; private set; }

        /// <summary>
        /// A null argument leaves that counter unchanged; for example Add(persistedCount: 3) adds 3
        /// to PersistedCount only.
        /// </summary>
        public void Add(long? discoveredCount = null, long? persistedCount = null)
        {
            // Shared mutable state, use a lock to update properties safely
            lock (_statsUpdateLock)
            {
                if (discoveredCount.HasValue)
                {
                    DiscoveredCount += discoveredCount.Value;
                }

                if (persistedCount.HasValue)
                {
                    PersistedCount += persistedCount.Value;
                }
            }
        }

        /// <summary>
        /// Merges another instance's totals into this one under this instance's lock.
        /// </summary>
        public void Add(WalkStats otherStats)
        {
            if (otherStats == null) throw new ArgumentNullException(nameof(otherStats));

            lock (_statsUpdateLock)
            {
                DiscoveredCount += otherStats.DiscoveredCount;
                PersistedCount += otherStats.PersistedCount;
            }
        }
    }
}
