namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants to open activity window.
/// </summary>
public class ShowActivityWindowIntent : UserIntentEvent
{
}
