/*
 * Declares a sync-to-backup migration call returning a boolean, plus a forced variant.
 */
namespace Amazon.CloudDrive.Helpers
{
    public interface ISyncToBackupMigrationHelper
    {
        bool SyncToBackupMigration();
        void ForceSyncToBackupMigration();
    }
}
