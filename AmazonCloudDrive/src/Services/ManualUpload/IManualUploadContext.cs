/*
 * Disposable parallel enumerator of upload slots that can be told to stop enumerating.
 */
using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.ManualUpload.UploadStrategy;

namespace Amazon.CloudDrive.Services.ManualUpload
{
    public interface IManualUploadContext : IParallelEnumerator<Slot>, IDisposable
    {
        void StopEnumerating();
    }
}
