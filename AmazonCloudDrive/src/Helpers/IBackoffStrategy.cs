/*
 * Maps a retry count to the time span to wait before retrying.
 */
using System;

namespace Amazon.CloudDrive.Helpers
{
    public interface IBackoffStrategy
    {
        TimeSpan GetBackOff(int currentRetryCount);
    }
}
