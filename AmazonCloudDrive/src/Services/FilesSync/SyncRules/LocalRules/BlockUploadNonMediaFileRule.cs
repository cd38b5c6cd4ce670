/*
 * Matches a local file record with a local path, after rejecting folders, nodes whose Kind is not
 * FILE, Delete or Download transfers, and cases where the cloud node's version is higher than the
 * last-synced one. The final answer is IsOtherType applied to the record's local name. The
 * SetStatusToSyncedOperation handle goes to the base LocalRule.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.Model;
using static Amazon.CloudDrive.Helpers.SupportedContentTypes.SupportedMimeMapping;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    public class BlockUploadNonMediaFileRule : LocalRule
    {
        public BlockUploadNonMediaFileRule(LateBound<SetStatusToSyncedOperation> op, IFileSystem fileSystem) : base(op)
        {
            _ = op ?? throw new ArgumentNullException(nameof(op));
            _ = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public override Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if(fileSyncRecord?.LocalPath == null)
            {
                return Task.FromResult(false);
            }

            if(fileSyncRecord.TargetType != TargetType.File)
            {
                return Task.FromResult(false);
            }

            // A missing node passes this check; only a node that is present with a Kind other than
            // FILE rejects.
            if(lastSyncNode != null && lastSyncNode.Kind != "FILE")
            {
                return Task.FromResult(false);
            }

            if(cloudNode != null && cloudNode.Kind != "FILE")
            {
                return Task.FromResult(false);
            }

            if(fileSyncRecord.TransferType == SyncTransferType.Delete || fileSyncRecord.TransferType == SyncTransferType.Download)
            {
                return Task.FromResult(false);
            }

            // Versions are compared only when both nodes exist: last synced 3 against cloud 5
            // rejects, while 5 against 5, or 6 against 5, falls through to the type check.
            if(lastSyncNode != null && cloudNode != null)
            {
                if(lastSyncNode.Version < cloudNode.Version)
                {
                    return Task.FromResult(false);
                }
            }

            // Reached only after every earlier check passed, so the local name alone decides the
            // result.
            return Task.FromResult(IsOtherType(fileSyncRecord.LocalName));
        }
    }
}
