using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.FilesSync;

namespace Amazon.CloudDrive.StartupTasks
{
    /// <summary>
    /// Startup steps that move a customer's data from one app version or mode to the next.
    /// </summary>
    public static class MigrationTasks
    {
        /// <summary>
        /// After a move from sync to backup, the sync database is no longer used: it is deleted
        /// and opened again empty, so the parts that still read it find no rows and a later
        /// return to sync starts with a new one.
        /// </summary>
        public class DeleteSyncDatabaseTask : StartupTask
        {
            private readonly IFilesSyncDatabase _syncDatabase;
            private readonly Mutable<ICustomerSettings> _customerSettings;

            public DeleteSyncDatabaseTask(IFilesSyncDatabase syncDatabase, Mutable<ICustomerSettings> customerSettings)
            {
                _syncDatabase = syncDatabase ?? throw new ArgumentNullException(nameof(syncDatabase));
                _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
            }

            protected override Task<bool> InternalShouldRun(StartupContext args)
            {
                var settings = _customerSettings();
                return Task.FromResult(GetType().ShouldRunAtStartup() && settings != null && !settings.AppMode.HasFlag(AppMode.Sync) && !args.EnablingSync);
            }

            protected override Task InternalRun(StartupContext args)
            {
                if (_syncDatabase is BaseDatabase database)
                {
                    App.Logger.Information("Sync is off: deleting the sync database.");
                    BaseDatabase.DeleteDatabase(database);
                }

                return Task.CompletedTask;
            }
        }
    }
}
