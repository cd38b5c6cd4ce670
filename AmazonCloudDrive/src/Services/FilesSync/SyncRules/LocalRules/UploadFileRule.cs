using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    /// <summary>
    /// Matches a file on disk in a selected place that has no usable cloud node yet, so it is
    /// uploaded.
    /// </summary>
    public class UploadFileRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;
        private readonly ISelectiveSyncService _selectiveSyncService;

        public UploadFileRule([NotNull] LateBound<UploadFileOperation> op, IFileSystem fileSystem, ISelectiveSyncService selectiveSyncService) : base(op)
        {
            _ = op ?? throw new ArgumentNullException(nameof(op));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _selectiveSyncService = selectiveSyncService ?? throw new ArgumentNullException(nameof(selectiveSyncService));
        }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (fileSyncRecord?.LocalPath == null || fileSyncRecord.TargetType != TargetType.File)
            {
                return TaskConstants.False;
            }

            // A PENDING node is an upload not finished yet, treated the same as no node (as in
            // CreateCloudFolderRule).
            var noCloudNode = cloudNode == null || cloudNode.Status == "PENDING";
            if (!noCloudNode)
            {
                return TaskConstants.False;
            }

            if (!_selectiveSyncService.IsRecordSelected(fileSyncRecord))
            {
                return TaskConstants.False;
            }

            return Task.FromResult(_fileSystem.Exists(fileSyncRecord.LocalPath));
        }
    }
}
