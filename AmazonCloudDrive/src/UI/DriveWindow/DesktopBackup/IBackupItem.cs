using System;
using System.ComponentModel;
using Amazon.CloudDrive.Infrastructure.State;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
    /// <summary>
    /// One backup entry in the desktop backup view.
    /// </summary>
    public interface IBackupItem : INotifyPropertyChanged, INotifyPropertyChanging, IDisposable
    {
        string Name { get; }
        string ScheduleId { get; }
        BackupItemStatusViewModel StatusViewModel { get; }
        bool Selected { get; set; } //Used to check/uncheck items in desktop backup
        /// <summary>
        /// Tells scheduled backups apart from others.
        /// </summary>
        bool IsScheduledBackup { get; }
        /// <summary>
        /// Get the value wrapper for backup transfer state.
        /// </summary>
        IBackupTransferState State { get; }
    }
}
