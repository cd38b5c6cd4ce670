using System;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Wraps a function so its result is reused until the expiry window passes, then recomputed on
    /// the next call.
    /// </summary>
    public static class CacheHelper
    {
        /// <summary>
        /// Caches the return value of a function, updating automatically every expires timespan
        /// </summary>
        /// <typeparam name="T">The value being cached type</typeparam>
        /// <param name="func">Function that we're going to cache</param>
        /// <param name="expires">Expire timespan</param>
        /// <returns>A cached version of the provided function</returns>
        public static Func<T> CacheValue<T>([NotNull] Func<T> func, TimeSpan expires)
        {
            if(func == null)
            {
                throw new ArgumentNullException("func");
            }

            T value = default(T);
            // MinValue forces the first call to compute. With expires of 5 s and a refresh at
            // 12:00:00, calls up to 12:00:05 return the cached value.
            DateTimeOffset lastRefreshed = DateTimeOffset.MinValue;
            object valueLock = new object();

            return () =>
            {
                // Unlocked fast path; a caller may briefly read the previous value while another
                // thread refreshes.
                if ((lastRefreshed + expires) > DateTimeOffset.Now)
                {
                    return value;
                }

                lock(valueLock)
                {
                    // Re-checked under the lock so threads that queued behind a refresh reuse its
                    // result instead of calling func again.
                    if ((lastRefreshed + expires) > DateTimeOffset.Now)
                    {
                        return value;
                    }

                    // If func throws, lastRefreshed is not updated, so the next call tries again.
                    value = func();
                    lastRefreshed = DateTimeOffset.Now;

                    return value;
                }
            };
        }
    }
}
