/*
 * Fetches the cloud drive's root node at every sync-mode startup and writes it into both the cloud
 * drive database and the files sync database. A failure to list or find the root ends the task
 * with a debug log. A failed save only produces a warning, and the task goes on.
 */
using System.Linq;
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FilesSync;
using Serilog;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Mode = AppMode.Sync, Frequency = RunFrequency.Always)]
    public class EnsureRootNodeIsInCloudAndSyncDatabasesTask : StartupTask
    {
        private readonly ICloudDriveService _service;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly IFilesSyncDatabase _syncDatabase;
        private readonly ILogger _logger;

        public EnsureRootNodeIsInCloudAndSyncDatabasesTask(ICloudDriveService service, ICloudDriveDatabase cloudDriveDatabase, IFilesSyncDatabase syncDatabase, ILogger logger)
        {
            Check.NotNull(service, nameof(service));
            Check.NotNull(cloudDriveDatabase, nameof(cloudDriveDatabase));
            Check.NotNull(syncDatabase, nameof(syncDatabase));
            Check.NotNull(logger, nameof(logger));

            this._service = service;
            _cloudDriveDatabase = cloudDriveDatabase;
            _syncDatabase = syncDatabase;
            _logger = logger;
        }

        protected override async Task InternalRun(StartupContext args)
        {
            // The query asks the service for root nodes only. A null response, an error status or
            // missing data all stop the task here.
            var nodes = await _service.ListNodes("isRoot:true").ConfigureAwait(false);
            if (nodes == null || !nodes.IsSuccessStatusCode || nodes.Data == null)
            {
                _logger.Debug("cannot proceed without root node");
                return;
            }

            // The result is filtered again by IsRoot. A root whose NodeId is null, empty or
            // whitespace counts as missing.
            var rootNode = nodes.Data?.Data?.FirstOrDefault(n => n.IsRoot);
            if (string.IsNullOrWhiteSpace(rootNode?.NodeId))
            {
                _logger.Debug("cannot proceed without root node");
                return;
            }

            if (!_cloudDriveDatabase.SaveNode(rootNode))
            {
                _logger.Warning("could not save node to cloud database");
            }

            // The sync database save runs even when the cloud database save failed.
            if (!_syncDatabase.SaveNode(rootNode))
            {
                _logger.Warning("could not save node to sync database");
            }
        }
    }
}
