/*
 * Contract for scanning local folders: either on demand, as a cancellable stream of path changes,
 * or by a request with no return value, alongside a shared Changed stream.
 */
using System;
using System.Threading;
using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface IFolderScannerService
    {
        IObservable<PathChange> Scan(FolderScanRequest request, CancellationToken cancellationToken);
        IObservable<PathChange> Changed { get; }

        void RequestScan(FolderScanRequest request);
    }
}
