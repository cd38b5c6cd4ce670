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
    /// Keeps both versions of a file changed on both sides: the local file is moved aside to a
    /// conflict copy beside it (uploaded as a new file), and the record waits, so the next pass finds
    /// the local file gone and the cloud version changed and downloads it.
    /// </summary>
    public class MoveLocalFileToConflictCopyOperation : SetStatusToWaitingOperation
    {
        private readonly IFileSystem _fileSystem;

        public MoveLocalFileToConflictCopyOperation([NotNull] IFilesSyncDatabase filesSyncDatabase, [NotNull] ILogger logger, [NotNull] IFileSystem fileSystem)
            : base(filesSyncDatabase, logger)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            var copyPath = GetConflictCopyPath(FileRecord.LocalPath, _fileSystem.Exists);
            Log.Information("keeping both versions of {path}: local copy moved to {copyPath}", FileRecord.LocalPath, copyPath);
            return Task.FromResult(_fileSystem.Move(FileRecord.LocalPath, copyPath));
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
