/*
 * Holds the editable preference values shown in the preferences view, loaded once from customer
 * info, customer settings, app settings and the startup status. Nine of the settings go through
 * SetDirtyIfChanged, which raises IsDirty when the user changes one of them. The rest only raise
 * change notifications. Constructor subscriptions keep the two bandwidth rates within the
 * supported range, clear the proxy address when the proxy type is not manual, and follow sync mode
 * from settings changes. PersistSyncSettings applies selective-sync folder changes after a
 * confirmation when folders are removed. Dispose releases those subscriptions and the
 * selective-sync view model.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.SelectiveSync;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    /// <summary>
    /// View model defines what is displayed and
    /// provides the supporting logic to maintain
    /// the <see cref="IPreferencesView"/> interface.
    ///
    /// Stated differently - the <see cref="IPreferencesView"/>
    /// will not have any state information except
    /// for what is provided by its bound <see cref="PreferencesViewModel"/>
    /// instance.
    ///
    /// The <see cref="PreferencesViewModel"/> note does not have
    /// any visibility into the platform/View specific <see cref="IPreferencesView"/>
    /// type, it should not under any circumstances hold onto a copy
    /// of any Platform/View specific object (i.e. NSControl).
    /// </summary>
    public class PreferencesViewModel : ReactiveLiteObject
    {
        /// <summary>
        /// Composite of the constructor's subscriptions, disposed in Dispose so the property
        /// observers stop.
        /// </summary>
        [NotNull]
        private readonly IDisposable _scope;

        [NotNull]
        private readonly ISelectiveSyncService _selectiveSyncService;

        [NotNull]
        private readonly IEventService _eventService;

        [NotNull]
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Set true by SetDirtyIfChanged; the constructor resets it after loading, because the
        /// initial assignments themselves go through those setters.
        /// </summary>
        private bool _isDirty;

        private bool _autoStartEnabled;

        private string _customerEmail;

        private string _customerName;

        private int _downloadRateCap;

        private bool _downloadThrottlingEnabled;

        private bool _excludeHiddenFiles;

        private int _downloadQueues;

        private int _minDownloadQueues;

        private int _maxDownloadQueues;

        private int _uploadQueues;

        private int _minUploadQueues;

        private int _maxUploadQueues;

        private string _mobileNumber;

        private bool _notificationsEnabled;

        private int _uploadRateCap;

        private bool _uploadThrottlingEnabled;

        private bool _excludeNewCloudFolders;

        private bool _saving;

        /// <summary>
        /// Owned by this view model: disposed and cleared in Dispose.
        /// </summary>
        private SelectiveSyncWindowViewModel _selectiveSyncWindowViewModel;

        private ProxySettingsType _proxySettingsType;

        private string _ipAddress;

        private int? _portNumber;

        private bool _isSyncEnabled;

        private BackupItemInterval _backupItemInterval;

        private ContentFilter _contentFilter;

        private bool _enableAutoConnect;

        private bool _enableNotificationBadging;

        private bool _enableDeduplicationForPhotosAndVideos;

        private bool _filterOutPotientialDuplicatesFromApplePhotosLibrary;

        private bool _showSyncTab;

        public PreferencesViewModel([NotNull] IAppSettings appSettings, 
            [NotNull] IAppStartup appStartup, 
            [NotNull] ICustomerInfo customerInfo, 
            [NotNull] ICustomerSettings customerSettings, 
            [NotNull] SelectiveSyncWindowViewModel selectiveSyncWindowViewModel,
            [NotNull] ISelectiveSyncService selectiveSyncService,
            [NotNull] IEventService eventService,
            [NotNull] IDialogService dialogService)
        {
            // Guard Clause 
            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings), "[NullGuard] appSettings is null.");
            }

            if (appStartup == null)
            {
                throw new ArgumentNullException(nameof(appStartup), "[NullGuard] appStartup is null.");
            }

            if (customerInfo == null)
            {
                throw new ArgumentNullException(nameof(customerInfo), "[NullGuard] customerInfo is null.");
            }

            if (customerSettings == null)
            {
                throw new ArgumentNullException(nameof(customerSettings), "[NullGuard] customerSettings is null.");
            }

            if (selectiveSyncWindowViewModel == null)
            {
                throw new ArgumentNullException(nameof(selectiveSyncWindowViewModel), "[NullGuard] selectiveSyncWindowViewModel is null.");
            }

            if (selectiveSyncService == null)
            {
                throw new ArgumentNullException(nameof(selectiveSyncService), "[NullGuard] selectiveSyncService is null.");
            }

            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService), "[NullGuard] eventService is null.");
            }

            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService), "[NullGuard] dialogService is null.");
            }

            // Configure Bandwidth Transfer Info (and clamping when it's out of range)
            var compositeDisposable = new CompositeDisposable();

            // The subscriptions exist before the initial values below are assigned, so stored
            // rates are clamped too. Writing the clamped value fires the observer once more, but
            // the value is then already in range. That write is equal to the current value, so
            // SetDirtyIfChanged stops there and the cycle ends.
            this.ObservableForPropertyValue(vm => vm.DownloadTransferKilobytesPerSecond)
                .Subscribe(_ => DownloadTransferKilobytesPerSecond = AdjustInput(DownloadTransferKilobytesPerSecond,
                                                                     appSettings.CustomerSettingsMinSupportedBandwidthThrottleRateInKiloBytesPerSecond,
                                                                     appSettings.CustomerSettingsMaxSupportedBandwidthThrottleRateInKiloBytesPerSecond))
                .WithScope(compositeDisposable);

            this.ObservableForPropertyValue(vm => vm.UploadTransferKilobytesPerSecond)
                .Subscribe(_ => UploadTransferKilobytesPerSecond = AdjustInput(UploadTransferKilobytesPerSecond,
                                                                   appSettings.CustomerSettingsMinSupportedBandwidthThrottleRateInKiloBytesPerSecond,
                                                                   appSettings.CustomerSettingsMaxSupportedBandwidthThrottleRateInKiloBytesPerSecond))
                .WithScope(compositeDisposable);

            // StartWith pushes the current settings first, so IsSyncEnabled is computed at once
            // and then again on every Changed emission.
            customerSettings.Changed
                            .StartWith(customerSettings)
                            .Subscribe(settings => IsSyncEnabled = settings.AppMode.HasFlag(AppMode.Sync))
                            .WithScope(compositeDisposable);

            // Any proxy type other than Manual wipes the address and port. These two setters do
            // not mark the model dirty.
            this.ObservableForPropertyValue(vm => vm.ProxySettingsType)
                .Subscribe(_ =>
                {
                    if (ProxySettingsType == ProxySettingsType.Manual)
                    {
                        return;
                    }
                    IpAddress = string.Empty;
                    PortNumber = null;
                }).WithScope(compositeDisposable);
            _scope = compositeDisposable;

            CustomerName = customerInfo.Name;
            CustomerEmail = customerInfo.Email;
            MobileNumber = customerInfo.MobileNumber;
            NotificationsEnabled = customerSettings.ShowNotifications;
            AutoStartEnabled = appStartup.GetApplicationStartupStatus();
            ExcludeHiddenFiles = customerSettings.ExcludeHiddenFilesAndFolders;
            // A stored rate of 0 means throttling is off. In that case the rate field shows the
            // default throttle rate, so turning throttling on starts from a usable value instead
            // of 0.
            DownloadThrottlingEnabled = customerSettings.DownloadTransferKiloBytesPerSecond != 0;
            DownloadTransferKilobytesPerSecond = DownloadThrottlingEnabled ? customerSettings.DownloadTransferKiloBytesPerSecond : appSettings.CustomerSettingsDefaultBandwidthRateInKiloBytesPerSecondIfThrottlingIsEnabled;
            UploadThrottlingEnabled = customerSettings.UploadTransferKiloBytesPerSecond != 0;
            UploadTransferKilobytesPerSecond = UploadThrottlingEnabled ? customerSettings.UploadTransferKiloBytesPerSecond : appSettings.CustomerSettingsDefaultBandwidthRateInKiloBytesPerSecondIfThrottlingIsEnabled;
            DownloadQueues = customerSettings.DownloadQueues;
            UploadQueues = customerSettings.UploadQueues;
            ExcludeNewCloudFolders = customerSettings.ExcludeNewCloudFolders;
            IsSyncEnabled = customerSettings.AppMode.HasFlag(AppMode.Sync);
            SelectiveSyncWindowViewModel = selectiveSyncWindowViewModel;
            ProxySettingsType = customerSettings.ProxySettingsType;
            // ProxySettingsType is assigned first, so any clearing it triggers happens before
            // these lines. The stored server and port are then loaded whatever the proxy type is.
            IpAddress = customerSettings.ProxyServer;
            PortNumber = customerSettings.ProxyPort;
            // The raw stored interval is wrapped in a BackupItemInterval for the view.
            BackupItemInterval = new BackupItemInterval(customerSettings.BackupItemInterval);
            ContentFilter = customerSettings.ContentFilter;
            EnableAutoConnect = customerSettings.EnableAutoConnect;
            EnableNotificationBadging = customerSettings.EnableNotificationBadging;
            EnableDeduplicationForPhotosAndVideos = customerSettings.EnableDeduplicationForPhotosAndVideos;
            FilterOutPotientialDuplicatesFromApplePhotosLibrary = customerSettings.FilterOutPotentialDuplicatesFromApplePhotosLibrary;

            // These limits are only stored; the DownloadQueues and UploadQueues setters do not
            // clamp against them.
            MaxDownloadQueues = appSettings.CustomerSettingsMaxSupportedDownloadQueues;
            MinDownloadQueues = appSettings.CustomerSettingsMinSupportedDownloadQueues;
            MaxUploadQueues = appSettings.CustomerSettingsMaxSupportedUploadQueues;
            MinUploadQueues = appSettings.CustomerSettingsMinSupportedUploadQueues;
            // Hide the Sync tab for users who never used it, or who were migrated.
            ShowSyncTab = (appSettings.CanEnableSync || customerSettings.AppMode.HasFlag(AppMode.Sync) || customerSettings.PreviouslyEnabledSync) &&
                          !customerSettings.HasSyncBeenMigratedToBackup;

            // Only the load above set the flag, not a user edit, so the model starts clean.
            _isDirty = false;

            _selectiveSyncService = selectiveSyncService;
            
            _eventService = eventService;
            
            _dialogService = dialogService;
        }

        /// <summary>
        /// Gathers the pending folder changes from the selective-sync view model and asks for
        /// confirmation only when folders were switched off. It then updates every changed node
        /// concurrently and publishes one SyncSettingsChangedEvent if any folder changed. Declining
        /// the dialog applies nothing.
        /// </summary>
        public async Task PersistSyncSettings()
        {
            // If Syncing wasn't initially enabled there's nothing to persist.
            if (!IsSyncEnabled)
            {
                return;
            }

            var changes = _selectiveSyncWindowViewModel.GetSelectiveSyncChanges();

            bool continueFolderUpdate = true;

            // Display the removing warning dialog only if there are some removed folders. This intentionally
            // doesn't check for removed *files* because they don't constitute data loss and aren't shown in
            // the UI.
            if (changes.SwitchedOffCount > 0)
            {
                // With ConfigureAwait(false), the rest of the method may continue on a thread-pool
                // thread instead of the calling context.
                var result = await _dialogService
                    .ShowModalDialog(Strings.clouddrive_desktop_selectivesyncwindow_confirmationbody,
                        Strings.clouddrive_desktop_selectivesyncwindow_confirmationbody,
                        Strings.clouddrive_desktop_preferences_okButton,
                        Strings.clouddrive_desktop_cancel)
                    .ConfigureAwait(false);

                // Any result other than the positive button, such as cancel, leaves all folders
                // unchanged.
                continueFolderUpdate = result == DialogResult.PositiveActionClicked;
            }

            if (continueFolderUpdate is false) return;

            // Only an explicit false deselects a node; any other value passes true. An empty
            // change list completes at once and publishes nothing. If any update faults or is
            // canceled, OnlyOnRanToCompletion skips the continuation, so no event is published and
            // awaiting throws TaskCanceledException instead of the update's own exception.
            await Task.WhenAll(changes.ChangedFolders.Select(changedNode => _selectiveSyncService.UpdateNode(changedNode.Node, !(changedNode.IsChecked == false)))).ContinueWith(
                     _ =>
                 {
                     if (changes.ChangedFolders.Any())
                         _eventService.Publish(new SyncSettingsChangedEvent());
                 },
                 TaskContinuationOptions.OnlyOnRanToCompletion).ConfigureAwait(false);
        }

        /// <summary>
        /// Setting it uses RaiseAndSetIfChanged, so marking the model dirty never recurses. In this
        /// class only the constructor clears it; callers can also reset it through the public
        /// setter.
        /// </summary>
        public bool IsDirty
        {
            get => _isDirty;
            set => this.RaiseAndSetIfChanged(ref _isDirty, value);
        }

        public string CustomerName
        {
            get => _customerName;
            set => this.RaiseAndSetIfChanged(ref _customerName, value);
        }

        public string CustomerEmail
        {
            get => _customerEmail;
            set => this.RaiseAndSetIfChanged(ref _customerEmail, value);
        }

        public string MobileNumber
        {
            get => _mobileNumber;
            set => this.RaiseAndSetIfChanged(ref _mobileNumber, value);
        }

        /// <summary>
        /// From here through UploadQueues, except the queue bounds, changes go through
        /// SetDirtyIfChanged and mark the model dirty.
        /// </summary>
        public bool NotificationsEnabled
        {
            get => _notificationsEnabled;
            set => this.SetDirtyIfChanged(ref _notificationsEnabled, value);
        }

        public bool AutoStartEnabled
        {
            get => _autoStartEnabled;
            set => this.SetDirtyIfChanged(ref _autoStartEnabled, value);
        }

        public bool ExcludeHiddenFiles
        {
            get => _excludeHiddenFiles;
            set => this.SetDirtyIfChanged(ref _excludeHiddenFiles, value);
        }

        public bool DownloadThrottlingEnabled
        {
            get => _downloadThrottlingEnabled;
            set => this.SetDirtyIfChanged(ref _downloadThrottlingEnabled, value);
        }

        public bool UploadThrottlingEnabled
        {
            get => _uploadThrottlingEnabled;
            set => this.SetDirtyIfChanged(ref _uploadThrottlingEnabled, value);
        }

        /// <summary>
        /// Kilobytes per second, kept within the app-settings bandwidth range by the constructor's
        /// subscription.
        /// </summary>
        public int DownloadTransferKilobytesPerSecond
        {
            get => _downloadRateCap;
            set => this.SetDirtyIfChanged(ref _downloadRateCap, value);
        }

        public int UploadTransferKilobytesPerSecond
        {
            get => _uploadRateCap;
            set => this.SetDirtyIfChanged(ref _uploadRateCap, value);
        }

        public int DownloadQueues
        {
            get => _downloadQueues;
            set => this.SetDirtyIfChanged(ref _downloadQueues, value);
        }

        /// <summary>
        /// The min and max queue bounds are set once from app settings and do not mark the model
        /// dirty.
        /// </summary>
        public int MinDownloadQueues
        {
            get => _minDownloadQueues;
            set => this.RaiseAndSetIfChanged(ref _minDownloadQueues, value);
        }

        public int MaxDownloadQueues
        {
            get => _maxDownloadQueues;
            set => this.RaiseAndSetIfChanged(ref _maxDownloadQueues, value);
        }

        public int UploadQueues
        {
            get => _uploadQueues;
            set => this.SetDirtyIfChanged(ref _uploadQueues, value);
        }

        public int MinUploadQueues
        {
            get => _minUploadQueues;
            set => this.RaiseAndSetIfChanged(ref _minUploadQueues, value);
        }

        public int MaxUploadQueues
        {
            get => _maxUploadQueues;
            set => this.RaiseAndSetIfChanged(ref _maxUploadQueues, value);
        }

        /// <summary>
        /// This and every setting below use RaiseAndSetIfChanged, so changing them does not set
        /// IsDirty.
        /// </summary>
        public bool ExcludeNewCloudFolders
        {
            get => _excludeNewCloudFolders;
            set => this.RaiseAndSetIfChanged(ref _excludeNewCloudFolders, value);
        }

        public ProxySettingsType ProxySettingsType
        {
            get => _proxySettingsType;
            set => this.RaiseAndSetIfChanged(ref _proxySettingsType, value);
        }

        public string IpAddress
        {
            get => _ipAddress;
            set => this.RaiseAndSetIfChanged(ref _ipAddress, value);
        }

        /// <summary>
        /// Null means no port; it is also set to null whenever the proxy type leaves Manual.
        /// </summary>
        public int? PortNumber
        {
            get => _portNumber;
            set => this.RaiseAndSetIfChanged(ref _portNumber, value);
        }

        public bool Saving
        {
            get => _saving;
            set => this.RaiseAndSetIfChanged(ref _saving, value);
        }

        public bool IsSyncEnabled
        {
            get => _isSyncEnabled;
            set => this.RaiseAndSetIfChanged(ref _isSyncEnabled, value);
        }

        /// <summary>
        /// Whatever instance is held here is disposed with this view model. Replacing it through
        /// the setter does not dispose the old one.
        /// </summary>
        public SelectiveSyncWindowViewModel SelectiveSyncWindowViewModel
        {
            get => _selectiveSyncWindowViewModel;
            set => this.RaiseAndSetIfChanged(ref _selectiveSyncWindowViewModel, value);
        }

        public BackupItemInterval BackupItemInterval
        {
            get => _backupItemInterval;
            set => this.RaiseAndSetIfChanged(ref _backupItemInterval, value);
        }

        public ContentFilter ContentFilter
        {
            get => _contentFilter;
            set => this.RaiseAndSetIfChanged(ref _contentFilter, value);
        }

        public bool EnableAutoConnect
        {
            get => _enableAutoConnect;
            set => this.RaiseAndSetIfChanged(ref _enableAutoConnect, value);
        }

        public bool EnableNotificationBadging
        {
            get => _enableNotificationBadging;
            set => this.RaiseAndSetIfChanged(ref _enableNotificationBadging, value);
        }

        public bool EnableDeduplicationForPhotosAndVideos
        {
            get => _enableDeduplicationForPhotosAndVideos;
            set => this.RaiseAndSetIfChanged(ref _enableDeduplicationForPhotosAndVideos, value);
        }

        public bool FilterOutPotientialDuplicatesFromApplePhotosLibrary
        {
            get => _filterOutPotientialDuplicatesFromApplePhotosLibrary;
            set => this.RaiseAndSetIfChanged(ref _filterOutPotientialDuplicatesFromApplePhotosLibrary, value);
        }
        public bool ShowSyncTab
        {
            get => _showSyncTab;
            set => this.RaiseAndSetIfChanged(ref _showSyncTab, value);
        }

        /// <summary>
        /// Clamps into the inclusive range [minSupported, maxSupported]. For example, with min 10
        /// and max 1000, 5 becomes 10, 2000 becomes 1000 and 300 stays 300.
        /// </summary>
        private int AdjustInput(int input, int minSupported, int maxSupported)
        {
            if (input < minSupported)
            {
                return minSupported;
            }

            if (input > maxSupported)
            {
                return maxSupported;
            }

            return input;
        }

        /// <summary>
        /// An equal value returns early, with no notification and no dirty mark. Otherwise IsDirty
        /// is set before the property change is raised, so a handler reacting to the property
        /// already sees IsDirty true.
        /// </summary>
        [CanBeNull]
        private TRet SetDirtyIfChanged<TRet>(ref TRet backingField, TRet newValue, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<TRet>.Default.Equals(backingField, newValue))
            {
                return newValue;
            }
            IsDirty = true;
            return RaiseAndSetIfChanged(ref backingField, newValue, propertyName);
        }
        
        /// <summary>
        /// The subscriptions are released whatever the disposing flag is. Nulling the
        /// selective-sync view model keeps a second Dispose from disposing it again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _scope.Dispose();
            _selectiveSyncWindowViewModel?.Dispose();
            _selectiveSyncWindowViewModel = null;
            base.Dispose(disposing);
        }
    }
}
