using System.Threading;
using System.Threading.Tasks;

using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules;

/// <summary>
/// Same contract as CloudRule, but GetOperation is not virtual, so every local rule builds its
/// operation through the factory.
/// </summary>
public abstract class LocalRule : ILocalRule
{
    private readonly LateBound<Operation>? _op;

    protected LocalRule(LateBound<Operation>? op)
    {
        _op = op;
    }

    /// <summary>
    /// With a null factory this returns null rather than throwing.
    /// </summary>
    [CanBeNull]
    public Operation? GetOperation([CanBeNull] Node? cloudNode, [CanBeNull] Node? lastSyncNode,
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
    public abstract Task<bool> IsMatch([CanBeNull] Node? cloudNode, [CanBeNull] Node? lastSyncNode,
        [CanBeNull] FilesSyncRecord? fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken);
}
