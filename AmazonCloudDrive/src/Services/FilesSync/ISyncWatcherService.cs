/*
 * Contract that exposes the sync operations it finds as an observable stream.
 */
using System;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface ISyncWatcherService
    {
        IObservable<Operation> OperationFound { get; }
    }
}
