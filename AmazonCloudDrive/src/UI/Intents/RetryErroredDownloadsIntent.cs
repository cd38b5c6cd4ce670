namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants to retry the errored downloads
/// </summary>
public class RetryErroredDownloadsIntent : UserIntentEvent
{
}
