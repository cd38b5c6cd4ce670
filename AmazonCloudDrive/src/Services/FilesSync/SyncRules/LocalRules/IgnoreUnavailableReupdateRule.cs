/*
 * Local sync rule that matches records queued for a reupdate retry whose local file is missing,
 * handing them to the ignored-record operation given to the base. ReupdateRule below makes the
 * same first check and matches the opposite case, when the file is present.
 */
using Serilog.Events;
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;

// ReSharper disable once CheckNamespace

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    public class IgnoreUnavailableReupdateRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;

        public IgnoreUnavailableReupdateRule(LateBound<IgnoredRecordOperation> op, IFileSystem fileSystem) : base(op)
        {
            _ = op ?? throw new ArgumentNullException(nameof(op));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public override Task<bool> IsMatch(
            [CanBeNull] Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            [CanBeNull] FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            // With a null record the ?. yields null, which differs from Reupdate, so a missing
            // record returns false here.
            if (fileSyncRecord?.RetryReason != RetryReason.Reupdate)
            {
                // Returns the shared completed task instead of allocating a new one per call.
                return TaskConstants.False;
            }

            // Matches when there is no local path or nothing exists at it. Either case is counted
            // once under SyncLocalContentNotFound at Information level.
            if (fileSyncRecord?.LocalPath is null || !_fileSystem.Exists(fileSyncRecord.LocalPath))
            {
                App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.SyncLocalContentNotFound, 1, null, LogEventLevel.Information);
                return TaskConstants.True;
            }
            return TaskConstants.False;
        }
    }
}
