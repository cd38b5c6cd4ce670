/*
 * Drives the sync tab's status banner and counts from app status, customer settings and global
 * transfer statistics. Initialize puts every subscription into one CompositeDisposable. Each
 * handler writes change-notifying properties: the queue and failure counts, the tab state and the
 * ShouldShow flags, which are each gated on the others. Worker-state changes run
 * RefreshWorkerState, which sets the pause flags between two RefreshAppStatus calls so
 * Configuring, Syncing and Synced are recomputed against current values. The owned
 * SyncItemsViewModel supplies the item list, takes the filter and load-suspension settings, and is
 * disposed with this tab.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;
using NullGuard;
using Splat;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.UI.DriveWindow.SyncTab;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    public class SyncStatusTabViewModel : TabScreenViewModel
    {
        private readonly IAppStatus _appStatus;
        private readonly ICustomerSettings _customerSettings;
        private readonly IGlobalSyncTransferState _syncTransferState;
        /// <summary>
        /// Holds every subscription made in Initialize, including the per-worker-state ones added
        /// later, so Dispose ends them all at once.
        /// </summary>
        private readonly CompositeDisposable _scope;

        /// <summary>
        /// Display flags derived from one another; they are set only in the Refresh methods and the
        /// FailedCount handler.
        /// </summary>
        private bool _shouldShowError;
        private int _remainingItems;
        private int _erroredCount;
        private bool _shouldShowConfiguring;
        private bool _shouldShowSyncing;
        private bool _shouldShowPausing;
        private bool _shouldShowPaused;
        private bool _shouldShowResuming;
        private bool _shouldShowSynced;

        public SyncStatusTabViewModel(
            SyncItemsViewModel syncItemsViewModel,
            IAppStatus appStatus,
            ISchedulers schedulers,
            ICustomerSettings customerSettings,
            IGlobalSyncTransferState syncTransferState)
        : base(schedulers)
        {
            if (syncItemsViewModel == null) throw new ArgumentNullException(nameof(syncItemsViewModel), "[NullGuard] syncItemsViewModel is null.");
            if (appStatus == null) throw new ArgumentNullException(nameof(appStatus), "[NullGuard] appStatus is null.");
            if (schedulers == null) throw new ArgumentNullException(nameof(schedulers), "[NullGuard] schedulers is null.");
            if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings), "[NullGuard] customerSettings is null.");
            if (syncTransferState == null) throw new ArgumentNullException(nameof(syncTransferState), "[NullGuard] syncTransferState is null.");

            _appStatus = appStatus;
            _customerSettings = customerSettings;
            _syncTransferState = syncTransferState;
            SyncItemsViewModel = syncItemsViewModel;
            // The Sync flag on AppMode selects the main list; without it the tab shows its empty
            // state. Initialize repeats this on every settings change.
            TabState = customerSettings.AppMode.HasFlag(AppMode.Sync)
                ? DriveWindowTabState.MainTab
                : DriveWindowTabState.EmptyState;

            _scope = new CompositeDisposable();
            Initialize();
        }


        private void Initialize()
        {
            // StartWith pushes the current status through RefreshAppStatus at once, so the flags
            // are correct before the first change arrives.
            _appStatus.Changed
                .StartWith(_appStatus)
                .Subscribe(RefreshAppStatus)
                .WithScope(_scope);

            _customerSettings.Changed
                .StartWith(_customerSettings)
                .Subscribe(x =>
                {
                    TabState = x.AppMode.HasFlag(AppMode.Sync)
                        ? DriveWindowTabState.MainTab
                        : DriveWindowTabState.EmptyState;
                })
                .WithScope(_scope);

            // Either count changing triggers a recompute that reads both current values, e.g. 3 in
            // progress and 7 queued give 10 remaining, whichever of the two fired.
            _syncTransferState.Stats
                .ObservableForPropertyValue(s => s.InProgressCount)
                .Merge(_syncTransferState.Stats
                    .ObservableForPropertyValue(x => x.QueuedCount))
                .Subscribe(_ =>
                {
                    RemainingItems = _syncTransferState.Stats.InProgressCount + _syncTransferState.Stats.QueuedCount;
                })
                .WithScope(_scope);

            _syncTransferState.Stats
                .ObservableForPropertyValue(s => s.FailedCount)
                .Subscribe(failedCount =>
                {
                    // A FailedCount of 2 shows the error banner; dropping back to 0 hides it.
                    ErroredCount = failedCount;
                    ShouldShowError = ErroredCount > 0;
                })
                .WithScope(_scope);

            // Null worker states are skipped; for each non-null one an inner subscription on its
            // State is added to _scope so Dispose ends it too. Both levels run on the task pool,
            // so the flags change off the calling thread.
            _syncTransferState
                .ObservableForPropertyValue(x => x.WorkerState)
                .Where(x => x != null)
                .ObserveOn(Schedulers.TaskpoolScheduler)
                .Subscribe(workerState =>
                {
                    _scope.Add(workerState
                        .ObservableForPropertyValue(x => x.State)
                        .ObserveOn(Schedulers.TaskpoolScheduler)
                        .Subscribe(currentState =>
                        {
                            RefreshWorkerState(workerState, currentState, _appStatus);
                        }));
                })
                .WithScope(_scope);

            WireEvents();
        }

        protected override void Dispose(bool disposing)
        {
            // Subscriptions end before the owned SyncItemsViewModel is disposed, since
            // RefreshSyncedState reads its TransferItems.
            _scope.Dispose();
            SyncItemsViewModel.Dispose();
            base.Dispose(disposing);
        }

        public override void SetFilter(TransferItemFilter filter)
        {
            // Only Failed and Syncing are list filters; any other value falls back to Syncing.
            switch(filter)
            {
                case TransferItemFilter.Failed:
                case TransferItemFilter.Syncing:
                    SyncItemsViewModel.SelectedFilter = filter;
                    break;
                default:
                    SyncItemsViewModel.SelectedFilter = TransferItemFilter.Syncing;
                    break;
            }
        }

        protected override void HandleSelectedScreen(bool isSelected)
        {
            // Suspends item loading and event handling in SyncItemsViewModel while the tab is
            // hidden; reselecting clears the flag, which makes SyncItemsViewModel reload its list
            // from the database.
            SyncItemsViewModel.SyncItemsLoadSuspended = !isSelected;
        }

        public SyncItemsViewModel SyncItemsViewModel { get; }

        public int RemainingItems
        {
            get => _remainingItems;
            private set => RaiseAndSetIfChanged(ref _remainingItems, value);
        }

        public int ErroredCount
        {
            get => _erroredCount;
            private set => RaiseAndSetIfChanged(ref _erroredCount, value);
        }


        public bool ShouldShowConfiguring
        {
            get => _shouldShowConfiguring;
            private set => RaiseAndSetIfChanged(ref _shouldShowConfiguring, value);
        }

        public bool ShouldShowPaused
        {
            get => _shouldShowPaused;
            private set => RaiseAndSetIfChanged(ref _shouldShowPaused, value);
        }

        public bool ShouldShowPausing
        {
            get => _shouldShowPausing;
            private set => RaiseAndSetIfChanged(ref _shouldShowPausing, value);
        }

        public bool ShouldShowResuming
        {
            get => _shouldShowResuming;
            private set => RaiseAndSetIfChanged(ref _shouldShowResuming, value);
        }

        public bool ShouldShowSyncing
        {
            get => _shouldShowSyncing;
            private set => RaiseAndSetIfChanged(ref _shouldShowSyncing, value);
        }

        public bool ShouldShowSynced
        {
            get => _shouldShowSynced;
            private set => RaiseAndSetIfChanged(ref _shouldShowSynced, value);
        }

        public bool ShouldShowError
        {
            get => _shouldShowError;
            private set => RaiseAndSetIfChanged(ref _shouldShowError, value);
        }

        private void RefreshAppStatus(IAppStatus appStatus)
        {
            // Synced is computed before and after Syncing: Syncing depends on the pause flags and
            // Configuring, and Synced excludes Syncing, so the second call sees the new value.
            // Example: IsSyncing true with nothing paused and no cold boot gives Syncing true, and
            // the final RefreshSyncedState then sets Synced false.
            RefreshSyncedState();
            ShouldShowConfiguring = appStatus.IsColdBooting;
            ShouldShowSyncing = appStatus.IsSyncing &&
                !ShouldShowPaused && !ShouldShowPausing &&
                !ShouldShowResuming && !ShouldShowConfiguring;
            RefreshSyncedState();
        }

        private void RefreshWorkerState(IWorkerState syncWorkerState,
            AggregatedWorkerState currentState,
            [AllowNull] IAppStatus appStatus)
        {
            // Refreshes ShouldShowConfiguring first so the three pause flags below are gated on
            // the current cold-boot value.
            RefreshAppStatus(appStatus);
            // A currentState equal to the enum's default value is treated as a transition: coming
            // from Running it shows Pausing, coming from Paused it shows Resuming.
            ShouldShowPausing = currentState == default(AggregatedWorkerState)
                && syncWorkerState.PreviousState == AggregatedWorkerState.Running
                && !ShouldShowConfiguring;

            ShouldShowResuming = currentState == default(AggregatedWorkerState)
                && syncWorkerState.PreviousState == AggregatedWorkerState.Paused
                && !ShouldShowConfiguring;

            ShouldShowPaused = currentState == AggregatedWorkerState.Paused
                && !ShouldShowConfiguring;
            // Recomputes Syncing and Synced against the pause flags just set; entering Paused, for
            // instance, turns Syncing off.
            RefreshAppStatus(appStatus);
        }

        private void RefreshSyncedState()
        {
            // Synced needs every other status flag off, no remaining transfers and an empty item
            // list; one item listed under the Failed filter keeps it false even when nothing is
            // queued.
            ShouldShowSynced = !ShouldShowSyncing && !ShouldShowResuming &&
                !ShouldShowPaused && !ShouldShowPausing &&
                !ShouldShowConfiguring && RemainingItems == 0 &&
                SyncItemsViewModel.TransferItems.Count == 0;
        }

        protected override void UpdateTabState()
        {
        }
    }
}
