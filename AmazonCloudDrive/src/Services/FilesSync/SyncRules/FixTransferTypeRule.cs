using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules;

public partial class FixTransferTypeRule : LocalRule
{
    /// <summary>
    /// The factory is required here, so GetOperation never yields null for lack of one.
    /// </summary>
    public FixTransferTypeRule(LateBound<FixTransferTypeOperation> op) : base(op)
    {
        if (op is null) throw new ArgumentNullException(nameof(op));
    }

    /// <summary>
    /// The resolver applies this rule itself, to a record read from the database whose operation
    /// has another transfer type than the record; that comparison needs the operation, so here only
    /// the record and the event source are checked.
    /// </summary>
    public override Task<bool> IsMatch(Node? cloudNode, Node? lastSyncNode, FilesSyncRecord? fileSyncRecord,
        SyncEvent syncEvent, CancellationToken cancellationToken)
    {
        return Task.FromResult(fileSyncRecord != null && syncEvent.EventSource.HasFlag(EventSource.Database));
    }
}
