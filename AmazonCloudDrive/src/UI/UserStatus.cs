
/*
 * Status kinds exposed by IDisplayItem.UserStatus; Processing is the default 0.
 */
namespace Amazon.CloudDrive.UI
{
    public enum UserStatus
    {
        Processing,
        Canceled,
        Failed,
        NeedsUserAttention,
        Waiting,
        Completed,
        Skipped,
        Unknown
    }
}
