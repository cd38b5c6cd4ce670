namespace Amazon.CloudDrive.Infrastructure
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Database;

    /// <summary>
    /// Base of the settings kept in a JSON file (app settings from the settings server, customer
    /// settings, outage settings, ...): watches the file, reloads it when it changes on disk, and
    /// calls WatcherChangedAction when its content really differs.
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
            _watcher.Changed += (sender, args) => Reload();
            _watcher.Created += (sender, args) => Reload();
            _watcher.Renamed += (sender, args) => Reload();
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

        protected void Reload() => Reload(3);

        private void Reload(int retries)
        {
            try
            {
                bool changed;
                lock (_reloadLock)
                {
                    if (!_db.Load(out changed))
                    {
                        // The writer may still hold the file (the watcher fires while it writes):
                        // look again shortly, so the last write is not missed.
                        if (retries > 0)
                        {
                            Task.Delay(200).ContinueWith(_ => Reload(retries - 1));
                        }

                        return;
                    }
                }

                if (changed)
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
