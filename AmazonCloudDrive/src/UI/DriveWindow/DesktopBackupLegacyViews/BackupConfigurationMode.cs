/*
 * Backup configuration modes; Create is the default value 0.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews
{
    public enum BackupConfigurationMode
    {
        Create,
        Edit,
        AutoConnect
    }
}
