/*
 * Disposable context that gates sync operations: it marks an operation as running, hands out
 * download and upload slots, checks for conflicts and resolution, and enumerates runnable
 * operations in parallel.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface ISyncContext : IDisposable
    {
        /// <summary>
        /// Each Try method returns its handle as an IDisposable through the out parameter, and the
        /// slot handles are marked as possibly null, so callers check the bool result before using
        /// one.
        /// </summary>
        bool TrySetRunning(Operation operation, out IDisposable running);
        bool TryGetDownloadSlot([CanBeNull] out IDisposable downloadSlot);
        bool TryGetUploadSlot([CanBeNull] out IDisposable uploadSlot);
        Task<bool> IsResolved(Operation operation, CancellationToken cancellationToken);

        /// <summary>
        /// By default a conflict is only reported; passing true also asks for a cancel and a
        /// rescan.
        /// </summary>
        bool IsInConflictWithRunningOperation(Operation operation, bool cancelAndRescanOnConflict = false);
        IParallelEnumerator<RunnableOperation> GetRunnableOperations();
    }
}
