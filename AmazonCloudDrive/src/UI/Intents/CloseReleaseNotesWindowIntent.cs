namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating that the release notes window has been closed.  
/// </summary>
public class CloseReleaseNotesWindowIntent : UserIntentEvent
{
}
