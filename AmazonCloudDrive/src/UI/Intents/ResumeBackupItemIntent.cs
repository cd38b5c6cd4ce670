using System;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants to resume a backup item.
/// </summary>
/// <remarks>
/// At present location of the Pause/Resume command is only on the
/// Backup Center page.
/// </remarks>
public class ResumeBackupItemIntent : UserIntentEvent
{
    /// <summary>
    /// Leaves Item null. Handlers must set it or check for null before use.
    /// </summary>
    public ResumeBackupItemIntent()
    {
    }

    /// <summary>
    /// Rejects a null item so intents built here always name the backup to resume.
    /// </summary>
    public ResumeBackupItemIntent(IBackupItem item)
    {
        Item = item ?? throw new ArgumentNullException(nameof(item));
    }

    public IBackupItem Item { get; set; }
}
