/*
 * Treats a local delete together with a cloud change as a move when the cloud rule is
 * MoveLocalFileRule or the node's set of parent ids differs from the last synced one.
 */
using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule
{
    /// <summary>
    /// A file deleted locally and moved in the cloud: the cloud file is downloaded again.
    /// </summary>
    public class DeleteLocalFileAndMoveCloudFileConflictRule : DeleteLocalFileAndChangedCloudFileConflictRuleBase
    {
        public DeleteLocalFileAndMoveCloudFileConflictRule(DownloadFileRule downloadFileRule) : base(downloadFileRule)
        {
        }

        protected override bool IsMatch([CanBeNull] ICloudRule cloudRule, [NotNull] Node cloudNode, [NotNull] Node lastSyncNode)
        {
            // Null parents count as empty, and both lists are sorted so order is ignored: [b, a]
            // equals [a, b], while [a] and [a, c] differ.
            return cloudRule is MoveLocalFileRule || !(cloudNode.Parents ?? new List<string>()).OrderBy(p => p).SequenceEqual((lastSyncNode.Parents ?? new List<string>()).OrderBy(p => p));
        }
    }
}
