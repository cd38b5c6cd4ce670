using System;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent to launch a BackupErrorWindowView of a failed backup group
/// </summary>
public class ShowBackupErrorWindowIntent : UserIntentEvent
{
    /// <summary>
    /// The id of the failed backup group must not be null. It cannot change after construction.
    /// </summary>
    public ShowBackupErrorWindowIntent(string id)
    {
        Id = id ?? throw new ArgumentNullException(nameof(id));
    }

    public string Id { get; private set; }
}
