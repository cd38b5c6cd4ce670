/*
 * Data-free event published by the migration banner's start-migration action.
 */
namespace Amazon.CloudDrive.UI.Intents;

public class SyncToBackupMigrationIntent : UserIntentEvent
{
}
