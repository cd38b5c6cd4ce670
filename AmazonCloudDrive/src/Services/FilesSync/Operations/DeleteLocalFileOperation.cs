/*
 * Local delete that removes the file outright through IFileSystem.Delete; the run, event and
 * completion flow all live in BaseDeleteLocalFileOperation. The constructor rejects every null
 * dependency with ArgumentNullException.
 */
using System;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations;

public class DeleteLocalFileOperation : BaseDeleteLocalFileOperation
{
    public DeleteLocalFileOperation(
        [NotNull] IFilesSyncDatabase filesSyncDatabase,
        [NotNull] ILogger logger,
        [NotNull] ICloudDriveScannerService cloudScanner,
        [NotNull] IFileSystem fileSystem,
        [NotNull] IEventService eventService,
        [NotNull] INodeService nodeService)
        : base(filesSyncDatabase, logger, cloudScanner, fileSystem, eventService, nodeService)
    {
        if (filesSyncDatabase == null)
        {
            throw new ArgumentNullException(nameof(filesSyncDatabase));
        }

        if (logger == null)
        {
            throw new ArgumentNullException(nameof(logger));
        }

        if (cloudScanner == null)
        {
            throw new ArgumentNullException(nameof(cloudScanner));
        }

        if (fileSystem is null)
        {
            throw new ArgumentNullException(nameof(fileSystem));
        }

        if (eventService == null)
        {
            throw new ArgumentNullException(nameof(eventService));
        }

        if (nodeService == null)
        {
            throw new ArgumentNullException(nameof(nodeService));
        }
    }

    protected override bool HandleFile(string path)
    {
        // The returned flag becomes the success of InternalRun; false makes the run fail and
        // suppresses the deleted event.
        return FileSystem.Delete(path);
    }
}
