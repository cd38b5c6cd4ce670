namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent for forcing one time sync deprecation, only to be used when we're attempting to offboard users
/// </summary>
public class ForceSyncToBackupMigrationIntent : UserIntentEvent
{
}
