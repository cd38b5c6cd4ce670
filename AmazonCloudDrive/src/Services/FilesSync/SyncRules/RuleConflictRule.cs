using System.Threading;
using System.Threading.Tasks;

using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules;

/// <summary>
/// Base of the conflict rules. CanHandleConflict stores in ChosenRule the rule whose operation
/// settles the case: the local or the cloud rule, another rule, or the conflict rule itself when
/// its own factory builds the operation. GetOperation builds that operation, so it must follow the
/// CanHandleConflict call that returned true on the same instance.
/// </summary>
public abstract class RuleConflictRule : IRuleConflictRule
{
    private readonly LateBound<Operation> _op;

    protected RuleConflictRule([CanBeNull] LateBound<Operation> op)
    {
        _op = op;
    }

    [CanBeNull]
    public IRule ChosenRule { get; private set; }

    public async Task<bool> CanHandleConflict([CanBeNull] ILocalRule localRule, [CanBeNull] ICloudRule cloudRule,
        [CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord,
        CancellationToken cancellationToken)
    {
        ChosenRule = await Choose(localRule, cloudRule, cloudNode, lastSyncNode, fileSyncRecord, cancellationToken).ConfigureAwait(false);
        return ChosenRule != null;
    }

    [CanBeNull]
    public Operation GetOperation([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode,
        [CanBeNull] FilesSyncRecord fileSyncRecord)
    {
        return ReferenceEquals(ChosenRule, this)
            ? _op?.Invoke(cloudNode, lastSyncNode, fileSyncRecord)
            : ChosenRule?.GetOperation(cloudNode, lastSyncNode, fileSyncRecord);
    }

    /// <summary>
    /// The rule that settles the conflict (this for the rule's own operation), or null when the
    /// pair of rules is not the one this rule handles.
    /// </summary>
    [CanBeNull]
    protected abstract Task<IRule> Choose([CanBeNull] ILocalRule localRule, [CanBeNull] ICloudRule cloudRule,
        [CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord,
        CancellationToken cancellationToken);

    /// <summary>
    /// A side has nothing to do when no rule of it matched or the one that matched gives no
    /// operation (the no-change rules).
    /// </summary>
    protected static bool HasNoOperation([CanBeNull] IRule rule, [CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode,
        [CanBeNull] FilesSyncRecord fileSyncRecord)
    {
        using var operation = rule?.GetOperation(cloudNode, lastSyncNode, fileSyncRecord);
        return operation == null;
    }
}
