using System;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants to scan and upload now a backup item.
/// </summary>
public class ScanAndUploadNowScheduleIntent : UserIntentEvent
{
    /// <summary>
    /// Leaves Item null. Handlers must set it or check for null before use.
    /// </summary>
    public ScanAndUploadNowScheduleIntent()
    {
    }

    /// <summary>
    /// Rejects a null item so intents built here always name the schedule to run now.
    /// </summary>
    public ScanAndUploadNowScheduleIntent(ScheduledBackupItem item)
    {
        Item = item ?? throw new ArgumentNullException(nameof(item));
    }
    
    public ScheduledBackupItem Item { get; set; }
}
