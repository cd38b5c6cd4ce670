/*
 * Matches any sync record whose status is Ignored and pairs it with the DoNothingOperation given
 * to the LocalRule base.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    public class IgnoredRecordRule : LocalRule
    {
        public IgnoredRecordRule([NotNull]LateBound<DoNothingOperation> op) : base(op) { }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [NotNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // A null record yields false through the null-conditional, despite the NotNull
            // annotation on the parameter.
            return Task.FromResult(fileSyncRecord?.Status == SyncStatus.Ignored);
        }
    }
}
