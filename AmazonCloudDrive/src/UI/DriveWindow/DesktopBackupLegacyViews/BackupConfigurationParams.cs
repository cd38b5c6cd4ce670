using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews
{
    /// <summary>
    /// What the backup configuration window opens with: the mode, the item to edit (or the folder
    /// of a new one), which ends the user may change, and the customer defaults a new item takes.
    /// </summary>
    public class BackupConfigurationParams
    {
        public BackupConfigurationParams()
        {
        }

        public BackupConfigurationParams([CanBeNull] ScheduledBackupItem backupItem)
        {
            BackupItem = backupItem;
        }

        public BackupConfigurationMode BackupConfigurationMode { get; set; }

        [CanBeNull] public ScheduledBackupItem BackupItem { get; set; }

        public bool CanChangeSource { get; set; }

        public bool CanChangeDestination { get; set; }

        /// <summary>Folder the local folder picker starts in, when the window asks for one.</summary>
        [CanBeNull] public string InitialPath { get; set; }

        public ContentFilter DefaultContentFilter { get; set; } = ContentFilter.Everything;

        [CanBeNull] public BackupItemInterval DefaultBackupItemInterval { get; set; }

        public bool DefaultAvoidDuplicates { get; set; }

        public bool IsExternal { get; set; }
    }
}
