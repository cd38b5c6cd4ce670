/*
 * Signs the customer out by stopping background workers, wiping local databases, stored tokens,
 * settings and cached folders, then signing out of the auth service and restarting or quitting.
 * Cleanup failures are only logged, while the auth sign-out and the restart or quit run in a
 * finally block, so they happen even when cleanup stops partway. Databases are reached through
 * Mutable wrappers at sign-out time, and any that come back null are skipped.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using JetBrains.Annotations;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure.Native;
using Amazon.CloudDrive.Infrastructure.SecureStorage;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.Weblab;
using Autofac;
using NullGuard;
using Splat;

namespace Amazon.CloudDrive.Infrastructure
{
    [NullGuard(ValidationFlags.Arguments)]
    public class CustomerSignOut : ICustomerSignOut
    {
        private readonly IAuthService _service;
        private readonly IAppRestart _appRestart;
        private readonly IAppShutdown _appShutdown;
        /// <summary>
        /// Invoked during sign-out to build the customer-specific name of the settings file.
        /// </summary>
        private readonly Mutable<ICustomerInfo> _customerInfo;
        private readonly IWorkersStateMachine _workersStateMachine;
        private readonly Mutable<IFilesSyncDatabase> _filesSyncDatabaseMutable;
        private readonly Mutable<ICloudDriveDatabase> _cloudDatabaseMutable;
        private readonly Mutable<IManualUploadDatabase> _manualUploadDatabaseMutable;
        private readonly Mutable<IManualDownloadDatabase> _manualDownloadDatabaseMutable;
        private readonly Mutable<ISchedulesDatabase> _schedulesDatabaseMutable;
        private readonly ITokenProvider _tokenProvider;

        public CustomerSignOut(IAuthService service,
            IAppRestart appRestart,
            IAppShutdown appShutdown,
            Mutable<ICustomerInfo> customerInfo,
            IWorkersStateMachine workersStateMachine,
            Mutable<IFilesSyncDatabase> filesSyncDatabaseMutable,
            Mutable<ICloudDriveDatabase> cloudDatabaseMutable,
            Mutable<IManualUploadDatabase> manualUploadDatabaseMutable,
            Mutable<IManualDownloadDatabase> manualDownloadDatabaseMutable,
            Mutable<ISchedulesDatabase> schedulesDatabaseMutable,
            ITokenProvider tokenProvider)
        {
            _service = service;
            _appRestart = appRestart;
            _appShutdown = appShutdown;
            _customerInfo = customerInfo;
            _workersStateMachine = workersStateMachine;
            _filesSyncDatabaseMutable = filesSyncDatabaseMutable;
            _cloudDatabaseMutable = cloudDatabaseMutable;
            _manualUploadDatabaseMutable = manualUploadDatabaseMutable;
            _manualDownloadDatabaseMutable = manualDownloadDatabaseMutable;
            _schedulesDatabaseMutable = schedulesDatabaseMutable;
            _tokenProvider = tokenProvider;
        }

        /// <summary>
        /// shouldRestart chooses between relaunching with the --signout argument and quitting
        /// outright.
        /// </summary>
        public async Task SignOut(bool shouldRestart = true)
        {
            try
            {
                try
                {
                    // Workers are stopped before the databases are cleared. Wait gives up after
                    // 1000 ms and its result is not checked, so sign-out continues even if workers
                    // are still stopping.
                    _workersStateMachine.StopAll(null).Wait(1000);
                    ClearAllDatabases();
                    _tokenProvider.RemoveStoredTokens();

                    var settingsFile = Path.Combine(Constants.LocalStoragePath, _customerInfo.Invoke().GetCustomerDatabaseFileName("settings.json"));
                    File.Delete(settingsFile);
                    var appSettings = Locator.Current.GetService<IAppSettings>();
                    var remoteHelper = Locator.Current.GetService<IRemoteExperimentHelper>();
                    // The treatment must equal "T1". If either service is not registered, the
                    // comparison is made against null and encryption counts as disabled.
                    var encryptionEnabled = remoteHelper?.GetTreatment(appSettings?.EnableEncryptedCustomerSettings) == "T1";
                    if (encryptionEnabled)
                    {
                        var encryptedSettingsProvider = Locator.Current.GetService<IEncryptedSettingsProvider>();
                        if (encryptedSettingsProvider != null)
                        {
                            await encryptedSettingsProvider.DeleteAllAsync();
                            App.Logger.Information("Called DeleteAllAsync on encrypted settings provider (no properties encrypted yet)");
                        }
                    }
                
                    // These are recursive deletes. Any exception here or earlier jumps to the
                    // catch and skips the rest of this block, so a failing thumbnail delete leaves
                    // the Weblab folder in place.
                    Directory.Delete(Constants.ThumbnailPath, true);
                    Directory.Delete(Constants.WeblabNativeClientPath, true);
                }
                catch (Exception e)
                {
                    // Only the message is logged. The exception is swallowed, so the finally block
                    // still runs.
                    App.Logger.Error("Error happened during sign out: {0}", e.Message);
                }
            }
            finally
            {
                // Because of ConfigureAwait(false), the restart or quit below may run off the
                // original synchronization context.
                await _service.SignOutAsync().ConfigureAwait(false);

                if (shouldRestart)
                {
                    _appRestart.Restart("--signout");
                }
                else
                {
                    _appShutdown.Quit();
                }
            }
        }

        /// <summary>
        /// All five databases are resolved before any is cleared, and the null-conditional calls
        /// skip any database that TryInvoke returned as null.
        /// </summary>
        internal void ClearAllDatabases()
        {
            var filesSyncDatabase = _filesSyncDatabaseMutable.TryInvoke();
            var db = _cloudDatabaseMutable.TryInvoke();
            var manualUploadDatabase = _manualUploadDatabaseMutable.TryInvoke();
            var manualDownloadDatabase = _manualDownloadDatabaseMutable.TryInvoke();
            var schedulesDatabase = _schedulesDatabaseMutable.TryInvoke();
            filesSyncDatabase?.DeleteAll();
            db?.DeleteAll();
            manualUploadDatabase?.DeleteAll();
            manualDownloadDatabase?.DeleteAll();
            schedulesDatabase?.DeleteAll();
        }
    }
}
