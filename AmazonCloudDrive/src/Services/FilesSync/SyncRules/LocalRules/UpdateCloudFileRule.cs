using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    /// <summary>
    /// Matches a synced file whose content on disk is no longer the cloud node's, so it is sent up
    /// as a new version of that node.
    /// </summary>
    public class UpdateCloudFileRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;

        public UpdateCloudFileRule([NotNull] LateBound<UpdateCloudFileOperation> op, IFileSystem fileSystem) : base(op)
        {
            _ = op ?? throw new ArgumentNullException(nameof(op));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (fileSyncRecord?.LocalPath == null || fileSyncRecord.TargetType != TargetType.File || !fileSyncRecord.LastSynced.HasValue)
            {
                return TaskConstants.False;
            }

            // A node trashed in the cloud meanwhile still matches: the conflict rules then pick the
            // cloud side.
            if (cloudNode == null || cloudNode.Kind != "FILE")
            {
                return TaskConstants.False;
            }

            var localFile = _fileSystem.GetPath(fileSyncRecord.LocalPath);
            if (localFile == null || !localFile.Exists)
            {
                return TaskConstants.False;
            }

            // Another size than the cloud's is new content for sure.
            if (localFile.Size != cloudNode.ContentProperties?.Size)
            {
                return TaskConstants.True;
            }

            // Same size: the content is hashed only when the file was touched since the record was
            // written, and an unknown cloud hash counts as other content.
            var touched = localFile.Size != fileSyncRecord.Size || !localFile.ModifiedDate.EqualToSeconds(fileSyncRecord.ModifiedDate);
            if (!touched)
            {
                return TaskConstants.False;
            }

            var cloudMd5 = cloudNode.ContentProperties?.MD5;
            if (string.IsNullOrEmpty(cloudMd5))
            {
                return TaskConstants.True;
            }

            using var stream = File.OpenRead(fileSyncRecord.LocalPath);
            var localMd5 = Convert.ToHexString(MD5.HashData(stream));

            return Task.FromResult(!string.Equals(localMd5, cloudMd5, StringComparison.OrdinalIgnoreCase));
        }
    }
}
