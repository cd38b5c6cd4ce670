using System;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants to pause a backup item.
/// </summary>
/// <remarks>
/// At present the location of the Pause/Resume command is only on the
/// Backup Center page.
/// </remarks>
public class PauseBackupItemIntent : UserIntentEvent
{
    /// <summary>
    /// Leaves Item null. Handlers must set it or check for null before use.
    /// </summary>
    public PauseBackupItemIntent()
    {
    }

    /// <summary>
    /// Rejects a null item so intents built here always name the backup to pause.
    /// </summary>
    public PauseBackupItemIntent(IBackupItem item)
    {
        Item = item ?? throw new ArgumentNullException(nameof(item));
    }

    public IBackupItem Item { get; set; }
}
