/*
 * Enumerates the places the drive window can be opened from. Unknown comes first, so it is both
 * the enum default 0 and the launch source that IDriveWindowController.BeginSheet assumes when
 * none is passed.
 */
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.ActivityWindow;
using System.Numerics;
using Amazon.CloudDrive.Services.Schedules;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    public enum DriveWindowLaunchSource
    {
        Unknown,
        FromMenubar,
        FromAutoplay,
        FromDockIcon,
        FromStatusPopup,
        FromNavMenu,
        FromDragAndDrop,
        FromNameConflictModal,
        FromNameConflictNotification,
        FromSyncToBackupMigration,
        /// <summary>
        /// FromUpsellModal is last, at value 10. Adding new members after it keeps every earlier
        /// value stable.
        /// </summary>
        FromUpsellModal
    }
}
