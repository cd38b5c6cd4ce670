using System;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// Runs work under a semaphore only when the semaphore can be taken within the timeout;
    /// otherwise the work is skipped.
    /// </summary>
    public static class LimitedConcurrentExecution
    {
        /// <summary>
        /// Returns whether the work ran. A timeout of 0 skips the work at once when the semaphore is taken.
        /// </summary>
        public static async Task<bool> RunIfAvailable(SemaphoreSlim semaphore, Func<Task> work, int timeoutInMilliseconds)
        {
            if (!await semaphore.WaitAsync(timeoutInMilliseconds).ConfigureAwait(false))
            {
                return false;
            }

            try
            {
                await work().ConfigureAwait(false);
                return true;
            }
            finally
            {
                semaphore.Release();
            }
        }
    }
}
