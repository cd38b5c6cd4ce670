namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating that the Selective Sync window has been closed.  
/// </summary>
public class CloseSelectiveSyncWindowIntent : UserIntentEvent
{
}
