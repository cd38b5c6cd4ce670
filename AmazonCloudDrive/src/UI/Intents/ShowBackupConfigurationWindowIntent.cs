using System;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants to edit new or existing backup items with parameter of type <see cref="BackupConfigurationParams"/>.
/// </summary>
public sealed class ShowBackupConfigurationWindowIntent : UserIntentEvent
{
    /// <summary>
    /// The parameters must not be null, and they cannot be changed after construction because the
    /// property has no setter.
    /// </summary>
    public ShowBackupConfigurationWindowIntent(BackupConfigurationParams param)
    {
        // The window cannot open without parameters, so a null argument fails here rather than
        // later in the handler.
        BackupConfigurationParams = param ?? throw new ArgumentNullException(nameof(param));
    }

    /// <summary>
    /// Gets the backup configuration parameters.
    /// </summary>
    public BackupConfigurationParams BackupConfigurationParams { get; }
}
