namespace Amazon.CloudDrive.UI.Intents.Onboarding;

/// <summary>
/// Used to show the sync folder picker to the user.
/// </summary>
public class ChooseSyncFolderIntent : UserIntentEvent
{
}
