/*
 * Local sync rule that matches records queued for a reupdate retry whose local file still exists,
 * pairing them with the reupdate operation given to the base. It is the counterpart of
 * IgnoreUnavailableReupdateRule, which takes the case where the file is gone.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using Serilog.Events;
using System;
using System.Threading;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    public class ReupdateRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;
        private readonly IHealthMetricService _healthMetricService;

        public ReupdateRule(LateBound<ReupdateOperation> op, IFileSystem fileSystem, IHealthMetricService healthMetricService) : base(op)
        {
            _ = op ?? throw new ArgumentNullException(nameof(op));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _healthMetricService = healthMetricService ?? throw new ArgumentNullException(nameof(healthMetricService));
        }

        public override Task<bool> IsMatch(
            [CanBeNull] Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            [CanBeNull] FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            // A null record makes the ?. comparison yield null, which is not Reupdate, so it
            // returns false.
            if (fileSyncRecord?.RetryReason != RetryReason.Reupdate)
            {
                return TaskConstants.False;
            }

            // A missing path or a file that no longer exists is left to
            // IgnoreUnavailableReupdateRule, which matches exactly that case.
            if (fileSyncRecord?.LocalPath is null || !_fileSystem.Exists(fileSyncRecord.LocalPath))
            {
                return TaskConstants.False;
            }

            // Counted once per match through the injected health metric service, whereas the
            // sibling rule uses the static App method.
            _healthMetricService.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.SyncLocalContentFound, 1, null, LogEventLevel.Information, null);

            return TaskConstants.True;
        }
    }
}
