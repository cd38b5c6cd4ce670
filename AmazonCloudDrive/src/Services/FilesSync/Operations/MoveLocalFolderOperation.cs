/*
 * Follows a cloud move of a folder on the local side by moving the local folder.
 * BaseMoveLocalOperation works out the paths, checks them and updates the record's path.
 */
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Follows locally a cloud folder that was moved into another folder.
    /// </summary>
    public class MoveLocalFolderOperation : BaseMoveLocalOperation
    {
        public MoveLocalFolderOperation([NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ILogger logger,
            [NotNull] ICloudDriveScannerService cloudScanner,
            [NotNull] ISyncPathMapper pathMapper,
            [NotNull] IFileSystem fileSystem) : base(filesSyncDatabase, logger, cloudScanner, pathMapper, fileSystem)
        {
        }

        protected override bool HandleMove(string fromPath, string toPath)
        {
            // Returns the Move result. On true, a folder-type record also has its child records
            // repointed to toPath by the base.
            return FileSystem.Move(fromPath, toPath);
        }
    }
}
