/*
 * View model areas: Sync at 0, then Downloader and Backup.
 */
namespace Amazon.CloudDrive.UI
{
    public enum ViewModelAssociatedWith
    {
        Sync,
        Downloader,
        Backup
    }
}
