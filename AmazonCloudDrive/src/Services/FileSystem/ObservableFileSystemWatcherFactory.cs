/*
 * Each call creates a new ObservableFileSystemWatcher for the given path, and nothing is cached.
 */
using JetBrains.Annotations;


namespace Amazon.CloudDrive.Services.FileSystem;


public class ObservableFileSystemWatcherFactory : IObservableFileSystemWatcherFactory
{
	/// <inheritdoc />
	public IObservableFileSystemWatcher CreateWatcher([NotNull]string path)
	{
		return new ObservableFileSystemWatcher(path);
	}
}
