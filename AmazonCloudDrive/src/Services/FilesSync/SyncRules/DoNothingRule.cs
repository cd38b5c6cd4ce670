/*
 * Rule whose operation is always a DoNothingOperation, built from the sync database and logger
 * checked for null and injected at construction.
 */
using System;

using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

using JetBrains.Annotations;

using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules;

public class DoNothingRule : IRule
{
    private readonly IFilesSyncDatabase _syncDatabase;
    private readonly ILogger _logger;

    public DoNothingRule(IFilesSyncDatabase syncDatabase, ILogger logger)
    {
        if (syncDatabase is null) throw new ArgumentNullException(nameof(syncDatabase));
        if (logger is null) throw new ArgumentNullException(nameof(logger));
        this._syncDatabase = syncDatabase;
        this._logger = logger;
    }

    public Operation GetOperation([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode,
        [CanBeNull] FilesSyncRecord fileRecord)
    {
        // Each call builds a new operation carrying the cloud node, last-synced node and file
        // record exactly as given; any of them may be null.
        var operation = new DoNothingOperation(_syncDatabase, _logger)
        {
            CloudNode = cloudNode,
            LastSyncNode = lastSyncNode,
            FileRecord = fileRecord,
        };
        return operation;
    }
}
