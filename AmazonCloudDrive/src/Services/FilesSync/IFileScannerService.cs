/*
 * Contract for a local file scanner that takes scan requests and reports path changes through one
 * observable stream.
 */
using System;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface IFileScannerService
    {
        IObservable<PathChange> Changed { get; }

        void RequestScan(FileScanRequest request);

        void RequestScan(FileScanRequest request, bool triggerRunLoop);
    }
}
