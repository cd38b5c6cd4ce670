namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating that the completed uploads have beeen cleared
/// </summary>
public class ClearCompletedUploadsIntent : UserIntentEvent
{
}
