using System.Threading;
using System.Threading.Tasks;

using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules;

/// <summary>
/// Subclasses decide in IsMatch whether the rule applies; GetOperation does not call IsMatch
/// itself.
/// </summary>
public abstract class CloudRule : ICloudRule
{
    private readonly LateBound<Operation>? _op;

    protected CloudRule(LateBound<Operation>? op)
    {
        this._op = op;
    }

    /// <summary>
    /// Returns null when no factory was given; virtual so a subclass can build its operation
    /// differently.
    /// </summary>
    [CanBeNull]
    public virtual Operation? GetOperation([CanBeNull] Node? cloudNode, [CanBeNull] Node? lastSyncNode,
        [CanBeNull] FilesSyncRecord? fileSyncRecord) => _op?.Invoke(cloudNode, lastSyncNode, fileSyncRecord);

    /// <summary>
    /// Does this node match this rule
    /// </summary>
    /// <param name="cloudNode"></param>
    /// <param name="lastSyncNode"></param>
    /// <param name="fileSyncRecord"></param>
    /// <param name="syncEvent"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>True if it's a match</returns>
    public abstract Task<bool> IsMatch(Node? cloudNode, Node? lastSyncNode, FilesSyncRecord? fileSyncRecord,
        SyncEvent syncEvent, CancellationToken cancellationToken);
}
