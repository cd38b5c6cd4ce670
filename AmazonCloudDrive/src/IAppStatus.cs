/*
 * Combines application status counts and flags, exposes the workers state machine, and publishes
 * itself through Changed. UpdateStatus returns nothing, so results are read back from the
 * properties.
 */
using System;
using Amazon.CloudDrive.Infrastructure.State.Workers;

namespace Amazon.CloudDrive
{
    public interface IAppStatus
    {
        IObservable<IAppStatus> Changed { get; }

        void UpdateStatus();

        int TotalErroredCount { get; }
        bool IsCustomerOverQuota { get; }
        bool IsNetworkAvailable { get; }
        bool IsServiceAvailable { get; }
        bool IsCustomerSignedIn { get; }
        bool IsColdBooting { get; }
        bool IsSyncing { get; }
        bool IsTransferring { get; }
        bool IsSyncEnabled { get; }
        bool HasUnreadNotifications { get; }

        IWorkersStateMachine WorkersStateMachine { get; }
    }
}
