using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.StartupTasks
{
    /// <summary>
    /// Refreshes the query planner's statistics (analyze) of every database once startup is done.
    /// </summary>
    public class DatabaseOptimizeTask : StartupTask
    {
        private readonly IEnumerable<BaseDatabase> _databases;

        public DatabaseOptimizeTask(IEnumerable<BaseDatabase> databases)
        {
            _databases = databases ?? throw new ArgumentNullException(nameof(databases));
        }

        protected override Task InternalRun(StartupContext args)
        {
            // Runs on a thread-pool thread so startup isn't held up. The databases are analyzed
            // one after another, and an exception from one stops the rest and faults the task.
            return Task.Run(() =>
            {
                foreach (var database in _databases)
                {
                    database.Analyze();
                }
            });
        }
    }
}
