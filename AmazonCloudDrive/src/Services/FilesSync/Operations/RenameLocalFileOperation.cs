/*
 * Follows a cloud rename of a file by renaming the local file. BaseMoveLocalOperation works out
 * the paths, checks them and updates the record; this class only does the rename itself.
 */
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Follows locally a cloud file that was renamed.
    /// </summary>
    public class RenameLocalFileOperation : BaseMoveLocalOperation
    {
        public RenameLocalFileOperation([NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ILogger logger,
            [NotNull] ICloudDriveScannerService cloudScanner,
            [NotNull] ISyncPathMapper pathMapper,
            [NotNull] IFileSystem fileSystem) : base(filesSyncDatabase, logger, cloudScanner, pathMapper, fileSystem)
        {
        }

        protected override bool HandleMove(string fromPath, string toPath)
        {
            // Uses Rename rather than Move. On false, the base returns early, so the record keeps
            // its old path.
            return FileSystem.Rename(fromPath, toPath);
        }
    }
}
