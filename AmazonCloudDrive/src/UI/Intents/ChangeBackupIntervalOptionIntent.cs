/*
 * Carries a scheduled backup item and the interval option chosen for it as a user intent event.
 * The two-argument constructor rejects a null item, while the parameterless one leaves both
 * properties for setters to fill.
 */
using System;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using ReactiveUI;
using IntervalOption = Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews.IntervalOption;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants to change BackupInterval option of the <see cref="ScheduledBackupItem"/> item.
/// </summary>
public class ChangeBackupIntervalOptionIntent : UserIntentEvent
{
    /// <summary>
    /// Item stays null here until a caller assigns it.
    /// </summary>
    public ChangeBackupIntervalOptionIntent()
    {
    }

    public ChangeBackupIntervalOptionIntent(ScheduledBackupItem item, IntervalOption intervalOption)
    {
        Item = item ?? throw new ArgumentNullException(nameof(item));
        IntervalOption = intervalOption;
    }

    public ScheduledBackupItem Item { get; set; }

    public IntervalOption IntervalOption { get; set; }
}
