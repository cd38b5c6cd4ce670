using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// The file system watcher told of an item that is no longer there (deleted or renamed away):
    /// the path is scanned again, and the scan decides whether it was deleted, renamed or moved.
    /// </summary>
    public class MissingFileScanOperation : Operation
    {
        private readonly IFileScannerService _fileScanner;

        public MissingFileScanOperation([NotNull] IFilesSyncDatabase filesSyncDatabase, [NotNull] ILogger logger, [NotNull] IFileScannerService fileScanner)
            : base(filesSyncDatabase, logger)
        {
            if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            _fileScanner = fileScanner ?? throw new ArgumentNullException(nameof(fileScanner));
        }

        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            if (!string.IsNullOrWhiteSpace(FileRecord?.LocalPath))
            {
                _fileScanner.RequestScan(new FileScanRequest(FileRecord.LocalPath));
            }

            return Task.FromResult(true);
        }

        public override bool Persist()
        {
            return true;
        }

        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            // The record is left as it is until the scan has looked at the path.
            operationStatus = OperationStatus.Completed;
            return true;
        }
    }
}
