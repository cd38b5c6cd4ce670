/*
 * Rule that decides whether it can settle a clash between a local rule and a cloud rule for the
 * same item, and exposes the rule it picked as ChosenRule, which may be null.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules
{
    public interface IRuleConflictRule : IRule
    {
        Task<bool> CanHandleConflict(ILocalRule localRule, ICloudRule cloudRule, Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken);
        [CanBeNull] IRule ChosenRule { get; }
    }
}
