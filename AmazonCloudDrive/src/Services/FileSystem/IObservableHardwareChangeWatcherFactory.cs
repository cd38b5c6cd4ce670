/*
 * Factory contract for the hardware change watcher.
 */
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public interface IObservableHardwareChangeWatcherFactory
    {
        /// <summary>
        /// The result may be null, so callers check it before subscribing.
        /// </summary>
        [CanBeNull]
        IObservableHardwareChangeWatcher CreateWatcher();
    }
}
