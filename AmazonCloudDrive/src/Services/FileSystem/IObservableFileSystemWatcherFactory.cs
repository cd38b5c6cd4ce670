/*
 * Factory contract that builds a file-system watcher for a given path.
 */
namespace Amazon.CloudDrive.Services.FileSystem
{
    public interface IObservableFileSystemWatcherFactory
    {
        IObservableFileSystemWatcher CreateWatcher(string path);
    }
}
