namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating that the processed download have beeen cleared
/// </summary>
public class ClearProcessedDownloadsIntent : UserIntentEvent
{
}
