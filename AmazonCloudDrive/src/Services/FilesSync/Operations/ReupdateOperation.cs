/*
 * Reuses the cloud file update operation and adds one step to its upload: once the inherited
 * upload returns a node, the record's retry reason is reset to none. The constructor passes its
 * eight dependencies to the base class and then null-checks each one. UploadFile is the only
 * override; it calls the base upload first and changes the record only afterwards.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// A file upload that also clears the record's retry reason once the upload succeeds.
    /// </summary>
    public class ReupdateOperation : UpdateCloudFileOperation
    {
        public ReupdateOperation([NotNull] IFilesSyncStorageService storageService,
            [NotNull] IFilesSyncDatabase syncDatabase,
            [NotNull] ILogger logger,
            [NotNull] IFileScannerService fileScanner,
            [NotNull] IFastHashService fastHashService,
            [NotNull] IAppSettings appSettings,
            [NotNull] INodeService nodeService,
            [NotNull] IFileSystem fileSystem)
            : base(storageService, syncDatabase, logger, fileScanner, fastHashService,
                appSettings, nodeService, fileSystem)
        {
            // In C# the base constructor runs before this body, so these checks throw only after
            // the base class has already received the arguments.
            if (storageService == null)
            {
                throw new ArgumentNullException("storageService", "[NullGuard] storageService is null.");
            }

            if (syncDatabase == null)
            {
                throw new ArgumentNullException("syncDatabase", "[NullGuard] syncDatabase is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            if (fileScanner == null)
            {
                throw new ArgumentNullException("fileScanner", "[NullGuard] fileScanner is null.");
            }

            if (fastHashService == null)
            {
                throw new ArgumentNullException("fastHashService", "[NullGuard] fastHashService is null.");
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");
            }

            if (nodeService == null)
            {
                throw new ArgumentNullException("nodeService", "[NullGuard] nodeService is null.");
            }

            if (fileSystem == null)
            {
                throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            }
        }

        protected override async Task<Node> UploadFile([NotNull] FileInfo fileInfo,
            [NotNull] HashStream hashStream,
            CancellationToken cancellationToken)
        {
            // Awaiting the base call first leaves the whole transfer, including use of the given
            // hash stream, to the inherited code; this override adds no upload logic of its own.
            var node = await base.UploadFile(fileInfo, hashStream, cancellationToken).ConfigureAwait(false);

            // This is reached only when the base upload returns without throwing, so a failed
            // upload keeps its retry reason for the next attempt.
            FileRecord.RetryReason = RetryReason.None; // clear retry reason

            // The node from the base upload is returned as it is, so callers get the same result a
            // plain update would give.
            return node;
        }
    }
}
