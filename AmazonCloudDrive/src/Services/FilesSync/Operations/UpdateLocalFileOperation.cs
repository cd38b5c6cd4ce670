/*
 * Downloads a cloud file over its existing local copy by reusing the inherited download and only
 * switching overwriting on.
 */
using JetBrains.Annotations;
using Amazon.CloudDrive.Services.FileSystem;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Downloads the new content of a synced cloud file over its local copy.
    /// </summary>
    public class UpdateLocalFileOperation : DownloadFileOperation
    {
        /// <summary>
        /// Passes every dependency unchanged to the download base and adds no state of its own.
        /// </summary>
        public UpdateLocalFileOperation([NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ILogger logger,
            [NotNull] ICloudDriveScannerService cloudScanner,
            [NotNull] ICloudDriveService cloudDriveService,
            [NotNull] ISyncPathMapper pathMapper,
            [NotNull] IFileSystem fileSystem) : base(filesSyncDatabase, logger, cloudScanner, cloudDriveService, pathMapper, fileSystem)
        {
        }

        /// <summary>
        /// True so the download replaces the file already on disk; the conflict-copy subclass
        /// relies on this after copying the local version aside.
        /// </summary>
        protected override bool Overwrite => true;
    }
}
