using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.ShortCircuitRules
{
    /// <summary>
    /// Leads both rule lists: a record that has been retried MaxRetriesBeforeSyncRecordReset times
    /// is dropped and scanned afresh instead of being retried again.
    /// </summary>
    public class ResetRecordRule : ILocalRule, ICloudRule
    {
        private readonly LateBound<ResetRecordOperation> _op;
        private readonly IAppSettings _appSettings;

        public ResetRecordRule([NotNull] LateBound<ResetRecordOperation> op, [NotNull] IAppSettings appSettings)
        {
            _op = op ?? throw new ArgumentNullException(nameof(op));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
        }

        public Operation GetOperation([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord)
        {
            return _op.Invoke(cloudNode, lastSyncNode, fileSyncRecord);
        }

        public Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (fileSyncRecord == null)
            {
                return Task.FromResult(false);
            }

            // Only records the sync pass reads from the database are reset: the reset operation
            // refuses Persist, which the watcher's events would call.
            if (!syncEvent.EventSource.HasFlag(EventSource.Database))
            {
                return Task.FromResult(false);
            }

            var maxRetries = _appSettings.MaxRetriesBeforeSyncRecordReset;

            // A limit of zero or less turns the reset off.
            return Task.FromResult(maxRetries > 0 && fileSyncRecord.Retries >= maxRetries);
        }
    }
}
