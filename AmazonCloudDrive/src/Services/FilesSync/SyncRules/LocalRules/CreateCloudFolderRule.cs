/*
 * Matches a folder record whose local folder exists on disk while the cloud has no node for it, or
 * only a PENDING one. The CreateCloudFolderOperation handle goes to the base LocalRule.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    public class CreateCloudFolderRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;

        public CreateCloudFolderRule(LateBound<CreateCloudFolderOperation> op, IFileSystem fileSystem) : base(op)
        {
            _ = op ?? throw new ArgumentNullException(nameof(op));
            _ = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));

            _fileSystem = fileSystem;
        }

        public override Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // A null record throws here instead of returning false.
            _ = fileRecord ?? throw new ArgumentNullException(nameof(fileRecord));

            if(fileRecord?.TargetType != TargetType.Folder)
            {
                return Task.FromResult(false);
            }

            if(fileRecord.LocalPath == null)
            {
                return Task.FromResult(false);
            }

            // A PENDING cloud node counts the same as a missing one.
            var noCloudNode = cloudNode == null || cloudNode.Status == "PENDING";

            // Because && short-circuits, Exists is checked only when there is no usable cloud
            // node.
            return Task.FromResult(noCloudNode && _fileSystem.Exists(fileRecord.LocalPath));
        }
    }
}
