/*
 * Local sync rule that matches file-system-sourced sync events whose record's local path the file
 * system filter reports as ignored. It passes null to the base instead of an operation.
 */
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using System;
using System.Threading;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    /// <summary>
    /// Matches file system events whose local path is ignored by the file system filter.
    /// </summary>
    public class LocalNoChangeForIgnoredPathRule : LocalRule
    {
        private readonly IFileSystemFilter _filter;
        public LocalNoChangeForIgnoredPathRule(IFileSystemFilter filter) : base(null)
        {
            _filter = filter ?? throw new ArgumentNullException(nameof(filter));
        }

        public override Task<bool> IsMatch(
            [CanBeNull] Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            // Unlike the other local rules, a null record throws here instead of simply not
            // matching.
            if (fileSyncRecord is null)
            {
                throw new ArgumentNullException(nameof(fileSyncRecord));
            }

            // HasFlag also accepts combined sources that include FileSystem, so only events
            // lacking that flag are rejected.
            if (!syncEvent.EventSource.HasFlag(EventSource.FileSystem))
            {
                return Task.FromResult(false);
            }

            // A record without a local path has nothing for the filter to test, so it never
            // matches.
            if (fileSyncRecord?.LocalPath is null)
            {
                return Task.FromResult(false);
            }

            try
            {
                var result = _filter.IsIgnored(fileSyncRecord.LocalPath, false);
                return Task.FromResult(result);
            }
            catch (Exception ex) when (ex.IsFilePermissionOrIOException())
            {
                // Exceptions that IsFilePermissionOrIOException accepts count as no match. Any
                // other exception propagates to the caller.
                return Task.FromResult(false);
            }
        }
    }
}
