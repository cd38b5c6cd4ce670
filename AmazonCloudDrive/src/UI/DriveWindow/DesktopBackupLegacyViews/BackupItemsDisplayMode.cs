/*
 * Layouts for backup items; List is the default value 0.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews
{
    public enum BackupItemsDisplayMode
    {
        List,
        DrillDown
    }
}
