using System;
using System.Diagnostics;
using System.Linq;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FileSystem;
using NullGuard;
using ReactiveUI;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Application mode handler class to enable/disable various app modes.
    /// </summary>
    public class AppModeHandler : IAppModeHandler
    {
        #region Fields

        /// <summary>
        /// Customer settings reference.
        /// </summary>
        private readonly ICustomerSettings _customerSettings;

        /// <summary>
        /// Application restart reference.
        /// </summary>
        private readonly IAppRestart _appRestart;

        /// <summary>
        /// framework File system interface.
        /// </summary>
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// It represents all the available states in-which the exectable worker in-this-machine can operate.
        /// </summary>
        private readonly IWorkersStateMachine _workersStateMachine;

        /// <summary>
        /// It represents database which is used by file/folder changes locally.
        /// </summary>
        private readonly Mutable<IFilesSyncDatabase> _filesSyncDatabase;

        /// <summary>
        /// For handling app sync folder actions
        /// </summary>
        private readonly IAppSyncFolder _appSyncFolder;

        #endregion

        #region Constructors

        /// <summary>
        /// Ctor
        /// </summary>
        public AppModeHandler(ICustomerSettings customerSettings,
                              IAppRestart appRestart,
                              IFileSystem fileSystem,
                              IWorkersStateMachine workersStateMachine,
                              Mutable<IFilesSyncDatabase> filesSyncDatabase,
                              IAppSyncFolder appSyncFolder)
        {
            if (customerSettings == null)
            {
                throw new ArgumentNullException("customerSettings");
            }
            if (appRestart == null)
            {
                throw new ArgumentNullException("appRestart");
            }
            if (fileSystem == null)
            {
                throw new ArgumentNullException("fileSystem");
            }
            if (workersStateMachine == null)
            {
                throw new ArgumentNullException("workersStateMachine");
            }
            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException("filesSyncDatabase");
            }
            if (appSyncFolder == null)
            {
                throw new ArgumentNullException("appSyncFolder");
            }

            // Reference(s)
            _customerSettings = customerSettings;
            _appRestart = appRestart;
            _fileSystem = fileSystem;
            _workersStateMachine = workersStateMachine;
            _filesSyncDatabase = filesSyncDatabase;
            _appSyncFolder = appSyncFolder;
        }

        #endregion

        #region IAppModeHandler Implementation

        /// <summary>
        /// Enable sync mode on this machine for the backup of the application.
        /// </summary>
        public void EnableSync()
        {
            // Enabling is a no-op when the Sync flag is already set, so the database is not wiped
            // and the app is not restarted a second time.
            if (IsSyncModeOn.Equals(true))
            {
                return;
            }

            // Delete sync database, so it is created again to start the sync process
            var syncDatabase = _filesSyncDatabase.TryInvoke();

            // TryInvoke can yield null when no sync database exists yet; in that case there is
            // nothing to delete and the restart alone turns sync on.
            if (syncDatabase != null)
            {
                var stopwatch = Stopwatch.StartNew();

                // The cast assumes every sync database is a BaseDatabase; any other implementation
                // would throw InvalidCastException here before the restart.
                BaseDatabase.DeleteDatabase((BaseDatabase)syncDatabase);

                stopwatch.Stop();
                var elapsedMilliseconds = stopwatch.ElapsedMilliseconds;
                App.Logger.Debug($"Time taken to delete sync db during enable/re-enable sync- {elapsedMilliseconds} ms");
            }

            // Restart app to enable Sync mode
            _appRestart.Restart($"--enable={AppMode.Sync}");
        }

        /// <summary>
        /// Disable sync mode on this machine for the backup of the application.
        /// </summary>
        public void DisableSync()
        {
            // Picks only workers whose first RunContextAttribute declares AppMode.Sync; workers
            // without the attribute, or whose first one names another mode, keep running.
            bool GetWorkersToStop(Workers.IWorker worker)
            {
                var attrs = worker.GetType().GetCustomAttributes(typeof(RunContextAttribute), true);
                if (attrs == null)
                {
                    return false;
                }
                var runCtxs = attrs.Cast<RunContextAttribute>();
                // Only the first attribute counts, so a worker carrying several RunContext
                // attributes is judged by whichever one reflection returns first.
                return runCtxs?.FirstOrDefault( )?.Mode == AppMode.Sync;
            };

            // Check if sync mode is currently off
            if (IsSyncModeOn == false)
            {
                // Disabling when sync is already off returns at once, so shortcut, favorites,
                // workers and icon are left untouched.
                return;
            }

            // Remove Sync mode flag from settings
            _customerSettings.AppMode &= ~AppMode.Sync;

            // Delete Sync files desktop shortcut, if any
            _fileSystem.DeleteShortcut("Amazon Drive");

            // Remove sync folder from favorites
            _appSyncFolder.RemoveSyncFolderFromFavorites();

            // Stop Sync workers specifically
            _workersStateMachine?.StopAll(GetWorkersToStop).Wait(500);

            // Remove sync folder branded icon
            _appSyncFolder.RemoveBrandedIcon();
        }

        /// <summary>
        /// Check if sync mode is on.
        /// </summary>
        public bool IsSyncModeOn => _customerSettings.AppMode.HasFlag(AppMode.Sync);

        #endregion
    }
}
