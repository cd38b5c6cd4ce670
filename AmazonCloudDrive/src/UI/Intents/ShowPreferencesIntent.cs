namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants to show preferences.
/// </summary>
public class ShowPreferencesIntent : UserIntentEvent
{
}
