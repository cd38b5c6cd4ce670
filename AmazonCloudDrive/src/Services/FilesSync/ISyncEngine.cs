/*
 * Contract for starting sync and reporting whether it is running.
 */
namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface ISyncEngine
    {
        bool IsSyncing { get; }
        void StartSync();
    }
}
