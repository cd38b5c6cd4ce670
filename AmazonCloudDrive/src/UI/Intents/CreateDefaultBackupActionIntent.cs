using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using JetBrains.Annotations;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Event raised by the default configure backup controller to indicate the
/// action of adding a new backup or editing existing backup settings.
/// </summary>
public class CreateDefaultBackupActionIntent : UserIntentEvent
{
    public CreateDefaultBackupActionIntent()
    {
    }

    /// <summary>
    /// A null item is allowed here, unlike the other backup intents. Handlers must accept a missing
    /// scheduled backup item.
    /// </summary>
    public CreateDefaultBackupActionIntent([CanBeNull] ScheduledBackupItem scheduledBackupItem)
    {
        ScheduledBackupItem = scheduledBackupItem;
    }

    public ScheduledBackupItem ScheduledBackupItem { get; set; }

}
