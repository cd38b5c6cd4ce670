namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Indicates that request to de-register this device from account.
/// </summary>
public class DeregisterUserIntent : UserIntentEvent
{
}
