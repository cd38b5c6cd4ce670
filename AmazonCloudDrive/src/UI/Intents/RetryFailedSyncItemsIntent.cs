namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent sent to sync engine to retry processing previously attempted but failed sync items.
/// </summary>
public class RetryFailedSyncItemsIntent : UserIntentEvent
{
}
