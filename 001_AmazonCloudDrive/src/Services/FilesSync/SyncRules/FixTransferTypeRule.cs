using System;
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
}
