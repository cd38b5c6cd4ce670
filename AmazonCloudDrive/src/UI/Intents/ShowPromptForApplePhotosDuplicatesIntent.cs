namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants to show Prompt for Apple Photos duplicates
/// </summary>
public class ShowPromptForApplePhotosDuplicatesIntent : UserIntentEvent
{

}
