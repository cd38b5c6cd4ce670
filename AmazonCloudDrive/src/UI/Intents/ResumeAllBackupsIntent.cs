namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants to Resume All backups.
/// </summary>
/// <remarks>
/// At present location of the Resume All command is only on the
/// Backup Center page.
/// </remarks>
public sealed class ResumeAllBackupsIntent : UserIntentEvent
{
}
