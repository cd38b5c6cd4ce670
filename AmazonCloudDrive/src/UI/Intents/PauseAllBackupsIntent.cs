namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants to Pause All backups.
/// </summary>
/// <remarks>
/// At present location of the Pause All command is only on the
/// Backup Center page.
/// </remarks>
public sealed class PauseAllBackupsIntent : UserIntentEvent
{
}
