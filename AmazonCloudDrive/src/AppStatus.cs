using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.UI.Helpers;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// The app's state as the menu bar shows it, read from its sources when asked: network and
    /// service availability, the signed-in customer and quota, cold boot, the transfers and
    /// the notifications. Changed gives the status at once to a new subscriber (the menu bar
    /// reads it before any change), then when the network or the service comes or goes, when the
    /// customer signs in, the account's quota or the cold boot changes, and, once signed in, when
    /// the workers' global state, a transfer state or the notifications change (at most every
    /// quarter second), and whenever UpdateStatus is called.
    /// </summary>
    public class AppStatus : IAppStatus, IDisposable
    {
        private readonly INetworkDetector _networkDetector;
        private readonly IServiceDetector _serviceDetector;
        private readonly Mutable<ICustomerInfo> _customerInfo;
        private readonly Mutable<ICustomerSettings> _customerSettings;
        private readonly IAccountInfo _accountInfo;
        private readonly IFolderColdBootInfo _coldBootInfo;
        // Resolved when read, not through a Lazy: a Lazy's lock held while the container builds the
        // value deadlocks with a worker whose constructor reads this status while being built.
        private readonly Func<IAppState> _appState;
        private readonly Func<IWorkersStateMachine> _workersStateMachine;
        private readonly Func<IPopupNotificationCenter> _notificationCenter;
        private readonly BehaviorSubject<IAppStatus> _changed;
        private readonly CompositeDisposable _subscriptions;
        private int _watchingCustomerSources;

        public AppStatus(INetworkDetector networkDetector, IServiceDetector serviceDetector, Mutable<ICustomerInfo> customerInfo,
            Mutable<ICustomerSettings> customerSettings, IAccountInfo accountInfo, IFolderColdBootInfo coldBootInfo,
            Func<IAppState> appState, Func<IWorkersStateMachine> workersStateMachine, Func<IPopupNotificationCenter> notificationCenter,
            IObservable<ICloudDriveEvent> events)
        {
            if (events == null) throw new ArgumentNullException(nameof(events));
            _networkDetector = networkDetector ?? throw new ArgumentNullException(nameof(networkDetector));
            _serviceDetector = serviceDetector ?? throw new ArgumentNullException(nameof(serviceDetector));
            _customerInfo = customerInfo ?? throw new ArgumentNullException(nameof(customerInfo));
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
            _accountInfo = accountInfo ?? throw new ArgumentNullException(nameof(accountInfo));
            _coldBootInfo = coldBootInfo ?? throw new ArgumentNullException(nameof(coldBootInfo));
            _appState = appState ?? throw new ArgumentNullException(nameof(appState));
            _workersStateMachine = workersStateMachine ?? throw new ArgumentNullException(nameof(workersStateMachine));
            _notificationCenter = notificationCenter ?? throw new ArgumentNullException(nameof(notificationCenter));
            _changed = new BehaviorSubject<IAppStatus>(this);

            _subscriptions = new CompositeDisposable(
                Observable.Merge(
                        _networkDetector.Select(_ => true),
                        _serviceDetector.Select(_ => true))
                    .Subscribe(_ => UpdateStatus()),
                events.Where(e => e is CustomerSettingsAvailableEvent || e is AccountStateEvent || e is NearQuotaEvent || e is Services.FilesSync.Events.FileColdBootCompletedEvent)
                    .Subscribe(_ =>
                    {
                        WatchCustomerSources();
                        UpdateStatus();
                    }));
        }

        /// <summary>
        /// The workers, transfers and notifications are the signed-in customer's: they are watched
        /// once a customer is signed in.
        /// </summary>
        private void WatchCustomerSources()
        {
            IObservable<Unit> Changes(INotifyPropertyChanged source) => source == null ? Observable.Empty<Unit>() : source.ObservableForAnyProperty().Select(_ => Unit.Default);
            try
            {
                if (!IsCustomerSignedIn || System.Threading.Interlocked.Exchange(ref _watchingCustomerSources, 1) == 1)
                {
                    return;
                }

                var notifications = _notificationCenter();
                _subscriptions.Add(Observable.Merge(
                        Changes(_workersStateMachine()),
                        Changes(_appState().BackupTransferState),
                        Changes(_appState().DownloadTransferState),
                        Changes(_appState().SyncTransferState),
                        notifications.NotificationPublished.Merge(notifications.NotificationElapsed).Select(_ => Unit.Default))
                    .Sample(TimeSpan.FromMilliseconds(250))
                    .Subscribe(_ =>
                    {
                        try
                        {
                            UpdateStatus();
                        }
                        catch (ObjectDisposedException)
                        {
                            // The container (and a subscriber's sources) went away at shutdown.
                        }
                    }));
            }
            catch (Exception)
            {
                // Not resolvable (yet, or the container is gone): the next sign-in event tries again.
                System.Threading.Interlocked.Exchange(ref _watchingCustomerSources, 0);
            }
        }

        /// <summary>
        /// A subscriber signed in also has the customer's sources watched (off its thread: they
        /// may be what is being built, and they take this status).
        /// </summary>
        public IObservable<IAppStatus> Changed => Observable.Defer(() =>
        {
            System.Threading.Tasks.Task.Run(WatchCustomerSources);
            return _changed;
        });

        public void UpdateStatus()
        {
            _changed.OnNext(this);
        }

        public int TotalErroredCount => TransferStates.Sum(state => state?.Stats?.FailedCount ?? 0);

        public bool IsCustomerOverQuota => IsCustomerSignedIn && _accountInfo.IsOverQuota;

        public bool IsNetworkAvailable => _networkDetector.IsAvailable;

        public bool IsServiceAvailable => _serviceDetector.IsAvailable;

        public bool IsCustomerSignedIn => _customerInfo() != null;

        public bool IsColdBooting => _coldBootInfo.IsColdBooting;

        public bool IsSyncing => IsInProgress(_appState().SyncTransferState);

        public bool IsTransferring => TransferStates.Any(IsInProgress);

        public bool IsSyncEnabled => _customerSettings()?.AppMode.HasFlag(AppMode.Sync) ?? false;

        public bool HasUnreadNotifications => _notificationCenter().Notifications.Any();

        public IWorkersStateMachine WorkersStateMachine => _workersStateMachine();

        public void Dispose()
        {
            _subscriptions.Dispose();
            _changed.Dispose();
        }

        private IGlobalTransferState[] TransferStates => new IGlobalTransferState[]
        {
            _appState().BackupTransferState, _appState().DownloadTransferState, _appState().SyncTransferState
        };

        private static bool IsInProgress(ITransferState state)
        {
            return state != null && (state.State == AggregatedTransferState.InProgress || state.State == AggregatedTransferState.Preparing);
        }
    }
}
