using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule
{
    /// <summary>
    /// A file updated both locally and in the cloud since the last sync: sending either version
    /// would overwrite the other, so both are kept. The local version is copied aside to a
    /// conflict copy, uploaded as a new file, and the cloud version is downloaded over the file.
    /// </summary>
    public class UpdateBothOnLocalAndCloudConflictRule : RuleConflictRule
    {
        public UpdateBothOnLocalAndCloudConflictRule(LateBound<UpdateLocalFileKeepingConflictCopyOperation> op) : base(op)
        {
            if (op == null) throw new ArgumentNullException(nameof(op));
        }

        protected override Task<IRule> Choose([CanBeNull] ILocalRule localRule, [CanBeNull] ICloudRule cloudRule, [CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
        {
            return Task.FromResult<IRule>(localRule is UpdateCloudFileRule && cloudRule is UpdateLocalFileRule ? this : null);
        }
    }
}
