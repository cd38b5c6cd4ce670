namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
    /// <summary>
    /// Enum representing alert/change severity in backup status.
    /// </summary>
    public enum BackupStatusAlertLevel
    {
        /// <summary>
        /// Levels that rank above Normal show an alert in the backup status.
        /// </summary>
        Normal, //No alert
        Info,   //Information about passing scans
        Warning,//Warning about folder replacement
        Error,  //Folder not found or access denied
        /// <summary>
        /// Success is last but is not the most severe level.
        /// </summary>
        Success //Performance improvements of cached scanning resulting in zero uploads
    }
}
