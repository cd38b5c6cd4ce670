using Serilog;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using SQLite;

// ReSharper disable once CheckNamespace

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    /// <summary>
    /// Specialized handling for the ColdBoot case, which sets certain conditions at startup that allows files placed
    /// directly onto a mounted ACD folder to be synced appropriately.
    /// </summary>
    public class ColdBootPreProcessingRule : ILocalRule
    {
        private readonly ISyncPathMapper      _pathMapper;
        private readonly IFilesSyncDatabase   _syncDb;
        private readonly ILogger              _logger;

        public ColdBootPreProcessingRule(ISyncPathMapper pathMapper, IFilesSyncDatabase syncDb, ILogger logger)
        {
            _pathMapper   =     pathMapper ?? throw new ArgumentNullException(nameof(pathMapper));
            _syncDb       =     syncDb     ?? throw new ArgumentNullException(nameof(syncDb));
            _logger       =     logger     ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// IsMatch has side effects: when it gets past the guards it sets the record to Unsynced,
        /// rewrites its path from the cloud node and saves it, even if it then reports no match.
        /// </summary>
        public async Task<bool> IsMatch(
            [CanBeNull] Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            [CanBeNull] FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            if (fileSyncRecord is null)
            {
                return false;
            }

            // the rule is intended to apply ONLY to the ColdBoot operation. A record with a full path set as the LocalPath,
            // but with a null DisplayPath, is left alone.
            if (fileSyncRecord.CloudStatus != CloudStatus.ColdBoot)
            {
                // Outside ColdBoot, a record with a LocalPath but no DisplayPath is skipped; a
                // ColdBoot record goes on whatever its paths are.
                if (!string.IsNullOrEmpty(fileSyncRecord.LocalPath) && string.IsNullOrEmpty(fileSyncRecord.DisplayPath))
                {
                    return false;
                }
            }

            if (cloudNode is null)
            {
                return false;
            }

            // we are likely here because we need to update fileSyncRecord.LocalPath to the value coming from _pathMapper.GetLocalPath(CloudNode)
            // it is also now our only way of kickstarting the sync process for local changes. The operation returned does a safe delete of the
            // SyncRecord so that it gets picked up for processing correctly the next time around.
            string localPath = await _pathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);

            // The status and path are changed in memory before the save, so they stay changed on
            // the record even when the save throws.
            fileSyncRecord.CloudStatus = CloudStatus.Unsynced;
            fileSyncRecord.SetPath(localPath);
            try
            {
                _syncDb.SaveFile(fileSyncRecord, null);
            }
            catch (UniqueConstraintViolationException e)
            {
                // A unique constraint clash means another record already holds this path; only
                // then does the rule match, so the forced delete in GetOperation removes this
                // record.
                App.AddHealthMetric(HealthMetrics.UniqueConstraintViolation.AttemptedFix, 1, e.Message, Serilog.Events.LogEventLevel.Information);
                return true;
            }
            // A successful save needs no operation, so the rule reports no match.
            return false;
        }

        public Operation GetOperation([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, FilesSyncRecord fileSyncRecord)
        {
            if (fileSyncRecord is null)
            {
                throw new ArgumentNullException(nameof(fileSyncRecord));
            }

            // ForceDelete is set because the record is removed whatever state the save left it in.
            return new DeleteRecordOperation(_syncDb, _logger)
            {
                ForceDelete = true,
                CloudNode = cloudNode,
                LastSyncNode = lastSyncNode,
                FileRecord = fileSyncRecord,
            };
        }
    }
}
