/*
 * Groups the three global transfer states for backup, download and sync into one object. All three
 * are required at construction and are then exposed through get-only properties, so the same
 * instances are kept for the object's lifetime.
 */
using JetBrains.Annotations;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Infrastructure.State.Transfer;

namespace Amazon.CloudDrive.Infrastructure.State
{
    public sealed class AppState : IAppState
    {
        public AppState([NotNull] IGlobalBackupTransferState globalBackupTransferState,
            [NotNull] IGlobalDownloadTransferState globalDownloadTransferState,
            [NotNull] IGlobalSyncTransferState globalSyncTransferState)
        {
            // Each argument is checked separately so the exception names the exact missing state.
            if (globalBackupTransferState == null) {
                throw new ArgumentNullException(nameof(globalBackupTransferState));
            }

            if (globalDownloadTransferState == null) {
                throw new ArgumentNullException(nameof(globalDownloadTransferState));
            }

            if (globalSyncTransferState == null) {
                throw new ArgumentNullException(nameof(globalSyncTransferState));
            }

            BackupTransferState = globalBackupTransferState;
            DownloadTransferState = globalDownloadTransferState;
            SyncTransferState = globalSyncTransferState;
        }

        public IGlobalBackupTransferState BackupTransferState { get; }
        public IGlobalDownloadTransferState DownloadTransferState { get; }
        public IGlobalSyncTransferState SyncTransferState { get; }
    }
}
