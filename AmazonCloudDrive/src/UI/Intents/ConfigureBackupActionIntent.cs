using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Event raised by the configure add/edit backup window to indicate the
/// window closed and to indicate the user action.
/// </summary>
public class ConfigureBackupActionIntent : UserIntentEvent
{
    /// <summary>
    /// Defaults to Close, so an intent with no action set reads as a plain close.
    /// </summary>
    public CloseAction CloseActionType { get; set; } = CloseAction.Close;

    public BackupConfigurationViewModel BackupConfigurationViewModel { get; set; } = null;
}
