using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Keeps both versions of a file changed on both sides: the local version is first copied to a
    /// conflict copy beside it (which the next scan uploads as a new file), then the cloud version
    /// is downloaded over the file. A download that fails leaves the local version where it was.
    /// </summary>
    public class UpdateLocalFileKeepingConflictCopyOperation : UpdateLocalFileOperation
    {
        public UpdateLocalFileKeepingConflictCopyOperation([NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ILogger logger,
            [NotNull] ICloudDriveScannerService cloudScanner,
            [NotNull] ICloudDriveService cloudDriveService,
            [NotNull] ISyncPathMapper pathMapper,
            [NotNull] IFileSystem fileSystem) : base(filesSyncDatabase, logger, cloudScanner, cloudDriveService, pathMapper, fileSystem)
        {
        }

        protected override Task<bool> InternalRun([NotNull] ISyncContext context, CancellationToken cancellationToken)
        {
            var copyPath = GetConflictCopyPath(FileRecord.LocalPath, FileSystem.Exists);
            Log.Information("keeping both versions of {path}: local version copied to {copyPath}", FileRecord.LocalPath, copyPath);
            File.Copy(FileRecord.LocalPath, copyPath);
            return base.InternalRun(context, cancellationToken);
        }

        /// <summary>
        /// "name (conflicted copy).ext" beside the file, numbered from 2 when that name is taken.
        /// </summary>
        public static string GetConflictCopyPath([NotNull] string path, [NotNull] Func<string, bool> exists)
        {
            var folder = Path.GetDirectoryName(path) ?? string.Empty;
            var name = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);
            var copyPath = Path.Combine(folder, $"{name} (conflicted copy){extension}");
            for (var i = 2; exists(copyPath); i++)
            {
                copyPath = Path.Combine(folder, $"{name} (conflicted copy {i}){extension}");
            }
            return copyPath;
        }
    }
}
