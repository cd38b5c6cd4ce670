/*
 * Decides whether a schedule error allows a retry.
 */
using System;

using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers.SupportedContentTypes;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Helpers;

namespace Amazon.CloudDrive.UI
{
    public static class ScheduleErrorExtensions
    {
        public static bool IsRetriable(this ScheduleError error)
        {
            if (error == ScheduleError.None)
            {
                return true;
            }
            // The unsigned cast turns values below one into large numbers, so only values one to
            // four return false and anything else throws.
            if ((uint)(error - 1) > 3u)
            {
                throw new ArgumentOutOfRangeException($"Unhandled Schedule Error: {error}");
            }
            return false;
        }
    }
}
