using System;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants to remove a backup item.
/// </summary>
/// <remarks>
/// At present the location of the Remove Backup command is only on the
/// list item.
/// </remarks>
public class RemoveBackupItemIntent : UserIntentEvent
{
    /// <summary>
    /// Leaves Item null. Handlers must set it or check for null before use.
    /// </summary>
    public RemoveBackupItemIntent()
    {
    }

    /// <summary>
    /// Rejects a null item so intents built here always name the backup to remove.
    /// </summary>
    public RemoveBackupItemIntent(ScheduledBackupItem item)
    {
        Item = item ?? throw new ArgumentNullException(nameof(item));
    }

    public ScheduledBackupItem Item { get; set; }
}
