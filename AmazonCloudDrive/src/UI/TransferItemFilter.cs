
/*
 * Transfer item filters; All is the default value 0.
 */
namespace Amazon.CloudDrive.UI
{
    public enum TransferItemFilter
    {
        All,
        Waiting,
        Processing,
        Completed,
        Canceled,
        Failed,
        Syncing,
        Skipped
    }
}
