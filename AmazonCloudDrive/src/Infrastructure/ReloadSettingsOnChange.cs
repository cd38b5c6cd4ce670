namespace Amazon.CloudDrive.Infrastructure
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Database;

    /// <summary>
    /// Base of the settings kept in a JSON file (app settings from the settings server, customer
    /// settings, outage settings, ...): watches the file, reloads it when it changes on disk, and
    /// calls WatcherChangedAction when its content really differs, or when its owner reloads it after
    /// saving it (the settings workers' timers wait for that first change, even when saved as it was).
    /// </summary>
    public abstract class ReloadSettingsOnChange : IDisposable
    {
        private readonly object _reloadLock = new object();
        private FileSystemWatcher _watcher;
        private ISettingsDatabase _db;

        protected void SetupWatcher(ISettingsDatabase db)
        {
            _db = db ?? throw new ArgumentNullException(nameof(db), "[NullGuard] db is null.");

            var directory = Path.GetDirectoryName(db.SettingsPath);
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                App.Logger.Warning("Settings folder of {SettingsPath} does not exist; changes are not watched.", db.SettingsPath);
                return;
            }

            _watcher = new FileSystemWatcher(directory, Path.GetFileName(db.SettingsPath))
            {
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.CreationTime
            };
            // The events come while the writer (FileShare.None) still writes; on macOS they come
            // after the write: the file is read once the write has ended, a moment later.
            _watcher.Changed += (sender, args) => ReloadAfterWrite();
            _watcher.Created += (sender, args) => ReloadAfterWrite();
            _watcher.Renamed += (sender, args) => ReloadAfterWrite();
            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Stops watching (the container that made the settings disposes them): each watcher holds
        /// an inotify instance, of which a user has few.
        /// </summary>
        public void Dispose() => _watcher?.Dispose();

        /// <summary>
        /// Called after the file was reloaded with a new content.
        /// </summary>
        protected virtual void WatcherChangedAction()
        {
            App.Logger.Information("Settings reloaded from {SettingsPath}", _db?.SettingsPath);
        }

        protected void Reload() => Reload(3, true);

        private void ReloadAfterWrite() => Task.Delay(200).ContinueWith(_ => Reload(3, false));

        private void Reload(int retries, bool saved)
        {
            try
            {
                bool changed;
                lock (_reloadLock)
                {
                    if (!_db.Load(out changed))
                    {
                        // The writer may still hold the file (a write longer than the wait):
                        // look again shortly, so the last write is not missed.
                        if (retries > 0)
                        {
                            Task.Delay(200).ContinueWith(_ => Reload(retries - 1, saved));
                        }

                        return;
                    }
                }

                if (changed || saved)
                {
                    WatcherChangedAction();
                }
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, "Failed to reload settings from {SettingsPath}", _db?.SettingsPath);
            }
        }
    }
}
