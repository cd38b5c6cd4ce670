/*
 * Refreshes the file-system details stored for a record from what is on disk now, without any
 * transfer. Persist and Complete both read the path's current info and write it to the sync
 * database when the path resolves. Complete then hands off to the base class for the final status.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class UpdateFileSystemInfoOperation : Operation
    {
        private readonly IFileSystem _fileSystem;

        public UpdateFileSystemInfoOperation([NotNull] IFileSystem fileSystem,
            [NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ILogger logger) : base(filesSyncDatabase, logger)
        {
            if (fileSystem == null)
            {
                throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            }

            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            this._fileSystem = fileSystem;
        }

        protected override Task<bool> InternalRun([NotNull] ISyncContext context, CancellationToken cancellationToken)
        {
            // The run step does no work; the update happens in Persist and again in Complete.
            return Task.FromResult(true);
        }

        public override bool Persist()
        {
            var fsInfo = _fileSystem.GetPath(this.FileRecord.LocalPath);

            if (fsInfo != null)
            {
                return this.FilesSyncDatabase.UpdateFileSystemInfo(this.FileRecord, fsInfo);
            }

            // A path that no longer resolves counts as a failed persist, and nothing is written.
            return false;
        }

        /// <summary>
        /// Folders skip the conflicting-operation check; files keep it.
        /// </summary>
        public override bool IgnoreConflictingOperationCheck => this.FileRecord.TargetType == TargetType.Folder;

        public override bool Complete(bool isResolved, [NotNull] out OperationStatus operationStatus)
        {
            operationStatus = OperationStatus.Completed;
            var fsInfo = _fileSystem.GetPath(this.FileRecord.LocalPath);

            if (fsInfo != null)
            {
                var success = this.FilesSyncDatabase.UpdateFileSystemInfo(this.FileRecord, fsInfo);
                if (!success)
                {
                    operationStatus = OperationStatus.Failed;
                }
            }

            // The base decides the final status and result, and is always called with isResolved
            // false regardless of the caller's argument.
            return base.Complete(false, out operationStatus);
        }
    }
}
