namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent to launch the get started page in a browser.
/// </summary>
public class LaunchGetStartedIntent : UserIntentEvent
{
}
