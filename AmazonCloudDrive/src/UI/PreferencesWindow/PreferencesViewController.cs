/*
 * Builds the preferences window's content view, adds its tabs, and binds each control to the
 * PreferencesViewModel both ways: control events write view model properties, while view model
 * property streams, each started with the current value, set radio checks, field editability and
 * field text. Buttons publish intents instead of acting themselves: selective sync, enabling and
 * disabling sync, sign-out, manage storage, and the OK and Cancel preference actions. Every
 * subscription joins one CompositeDisposable, which Dispose releases before the tab views.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.SelectiveSync;

namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    /// <summary>
    /// Controller for Preferences Window.
    /// </summary>
    public class PreferencesViewController : NSViewController
    {
        /// <summary>
        /// Collects every binding made in Initialize and the two tab helpers, so one Dispose
        /// releases them all.
        /// </summary>
        private readonly CompositeDisposable _scope;
        private readonly PreferencesViewModel _viewModel;
        private GeneralPreferencesTabView _generalTab;
        private BackupPreferencesTabView _backupTab;
        private BandwidthPreferencesTabView _bandwidthTab;
        private ProxyPreferencesTabView _proxyTab;
        /// <summary>
        /// All five tabs are created and later bound, including the sync tab when ShowSyncTab keeps
        /// it out of the tab control.
        /// </summary>
        private SyncPreferencesTabView _syncTab;

        /// <summary>
        /// Initializes a new instance of the <see cref="PreferencesViewController"/> class.
        /// </summary>
        /// <param name="viewModel">The view model associated with the view controller.</param>
        /// <exception cref="ArgumentNullException">Thrown when the viewModel parameter is null.</exception>
        public PreferencesViewController(PreferencesViewModel viewModel)
        {
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            // Set through base.View because the View property declared below only casts it and has
            // no setter.
            base.View = new PreferencesView();

            _generalTab = new GeneralPreferencesTabView();
            _backupTab = new BackupPreferencesTabView();
            _bandwidthTab = new BandwidthPreferencesTabView();
            _proxyTab = new ProxyPreferencesTabView();
            _syncTab = new SyncPreferencesTabView();

            // Tabs appear in the order they are added: general, backup, bandwidth, proxy, then
            // sync when allowed.
            View.TabControl.Add(_generalTab);
            View.TabControl.Add(_backupTab);
            View.TabControl.Add(_bandwidthTab);
            View.TabControl.Add(_proxyTab);
            // The view model hides the Sync tab for users who never used it, or who were migrated.
            if (_viewModel.ShowSyncTab)
            {
                View.TabControl.Add(_syncTab);
            }

            // Must exist before Initialize runs, because every WithScope call there adds to it.
            _scope = new CompositeDisposable();
            Initialize();
        }

        /// <summary>
        /// Shows the view model values in the tabs and wires the controls back to the view model.
        /// </summary>
        protected void Initialize()
        {
            // The general tab is filled from the view model before its checkboxes are bound, so
            // the controls start at the stored values.
            _generalTab.SetCustomerName(_viewModel.CustomerName);
            _generalTab.SetCustomerIdentifier(_viewModel.CustomerEmail);
            _generalTab.StartOnStartup = _viewModel.AutoStartEnabled;
            // The tab asks whether to include hidden files while the view model stores the
            // exclusion, so the value is inverted here and again when the check writes back.
            _generalTab.IncludeHiddenFiles = !_viewModel.ExcludeHiddenFiles;
            _generalTab.EnableAutoConnect = _viewModel.EnableAutoConnect;
            _generalTab.EnableNotificationBadging = _viewModel.EnableNotificationBadging;
            _generalTab.FilterOutPotientialDuplicatesFromApplePhotosLibrary = _viewModel.FilterOutPotientialDuplicatesFromApplePhotosLibrary;

            // Each handler ignores the event value and reads the control's state at that moment,
            // so the view model receives the state after the click.
            _generalTab.StartOnStartupCheck.Subscribe(_ => _viewModel.AutoStartEnabled = _generalTab.StartOnStartup).WithScope(_scope);
            _generalTab.IncludeHiddenFilesCheck.Subscribe(_ => _viewModel.ExcludeHiddenFiles = !_generalTab.IncludeHiddenFiles).WithScope(_scope);
            _generalTab.EnableExternalDriveCheck.Subscribe(_ => _viewModel.EnableAutoConnect = _generalTab.EnableAutoConnect).WithScope(_scope);
            _generalTab.EnableNotificationBadgingCheck.Subscribe(_ => _viewModel.EnableNotificationBadging = _generalTab.EnableNotificationBadging).WithScope(_scope);
            _generalTab.FilterOutPotientialDuplicatesFromApplePhotosLibraryCheck.Subscribe(_ => _viewModel.FilterOutPotientialDuplicatesFromApplePhotosLibrary = _generalTab.FilterOutPotientialDuplicatesFromApplePhotosLibrary).WithScope(_scope);

            // Runs whether or not the sync tab was added, so its controls always hold the current
            // value.
            _syncTab.ExcludeNewCloudFolders = _viewModel.ExcludeNewCloudFolders;
            _syncTab.ExcludeNewCloudFoldersObservable.Subscribe(_ => _viewModel.ExcludeNewCloudFolders = _syncTab.ExcludeNewCloudFolders).WithScope(_scope);

            // The intent is built by the lambda when the button fires, so it carries the view
            // model's selective sync model as it is then.
            _syncTab.SelectiveSyncButton.AsObservable()
                .PublishIntent(() => new ShowSelectiveSyncWindowIntent(SelectiveSyncWindowSource.Preferences, _viewModel.SelectiveSyncWindowViewModel))
                .WithScope(_scope);
            // Enable and disable publish separate intents, both tagged as coming from the
            // preferences window.
            _syncTab.EnableSyncButton.AsObservable().PublishIntent(() => new EnableSyncIntent(ToggleSyncSource.FromPreferences)).WithScope(_scope);
            _syncTab.DisableSyncButton.AsObservable().PublishIntent(() => new DisableSyncIntent(ToggleSyncSource.FromPreferences)).WithScope(_scope);

            _generalTab.SignoutButton.PublishIntent<DeregisterUserIntent>().WithScope(_scope);
            _generalTab.ManageStorageButton.PublishIntent(() => new LaunchCloudDriveLinkIntent(CloudDriveLink.ManageStorage)).WithScope(_scope);

            // Both helpers add their bindings to the same scope, so they run after it was created.
            InitializeBandwidthTab();
            InitializeProxyTab();

            // OK applies the changes through the preferences intent, whose handler also closes
            // the window; Cancel only closes it, so nothing is saved.
            View.OkButton.AsObservable()
                .PublishIntent(() => new PreferencesActionIntent(CloseAction.ApplyAndClose, _viewModel))
                .WithScope(_scope);
            View.CancelButton.AsObservable()
                .PublishIntent(() => new PreferencesActionIntent(CloseAction.Close, _viewModel))
                .WithScope(_scope);
        }

        /// <summary>
        /// Sliders set the number of parallel transfers; the radio pair turns the rate limit on or
        /// off, and the rate field (editable only while limited) takes the rate, which the view
        /// model clamps to the supported range.
        /// </summary>
        private void InitializeBandwidthTab()
        {
            var tab = _bandwidthTab;
            // Each slider is set up with the view model's minimum, maximum and current queue count
            // before its moves are bound.
            tab.SetSliderAndLabels(tab.UploadSlider, _viewModel.MinUploadQueues, _viewModel.MaxUploadQueues, _viewModel.UploadQueues);
            tab.SetSliderAndLabels(tab.DownloadSlider, _viewModel.MinDownloadQueues, _viewModel.MaxDownloadQueues, _viewModel.DownloadQueues);
            // Each slider move writes the new queue count straight into the view model.
            tab.UploadSlider.AsObservable().Subscribe(value => _viewModel.UploadQueues = value).WithScope(_scope);
            tab.DownloadSlider.AsObservable().Subscribe(value => _viewModel.DownloadQueues = value).WithScope(_scope);

            // Radio clicks only set the flag; the flag subscriptions below set both check marks
            // and the field's editability, which keeps each pair exclusive.
            tab.UploadRateDontLimitRadioButton.Subscribe(_ => _viewModel.UploadThrottlingEnabled = false).WithScope(_scope);
            tab.UploadRateLimitToRadioButton.Subscribe(_ => _viewModel.UploadThrottlingEnabled = true).WithScope(_scope);
            tab.DownloadRateDontLimitRadioButton.Subscribe(_ => _viewModel.DownloadThrottlingEnabled = false).WithScope(_scope);
            tab.DownloadRateLimitToRadioButton.Subscribe(_ => _viewModel.DownloadThrottlingEnabled = true).WithScope(_scope);
            // StartWith runs the current flag through the same code at once, so the radios and
            // field are right before any change.
            _viewModel.ObservableForPropertyValue(vm => vm.UploadThrottlingEnabled)
                .StartWith(_viewModel.UploadThrottlingEnabled)
                .Subscribe(limited =>
                {
                    // For example, limited true checks Limit To, clears Don't Limit and makes the
                    // rate field editable.
                    tab.UploadRateDontLimitCheck = !limited;
                    tab.UploadRateLimitToCheck = limited;
                    tab.UploadRateInputField.Editable = limited;
                }).WithScope(_scope);
            _viewModel.ObservableForPropertyValue(vm => vm.DownloadThrottlingEnabled)
                .StartWith(_viewModel.DownloadThrottlingEnabled)
                .Subscribe(limited =>
                {
                    tab.DownloadRateDontLimitCheck = !limited;
                    tab.DownloadRateLimitToCheck = limited;
                    tab.DownloadRateInputField.Editable = limited;
                }).WithScope(_scope);

            // The rate is read as an integer only when editing ends, not per keystroke.
            tab.UploadRateInputField.EditingEndedAsObservable()
                .Subscribe(_ => _viewModel.UploadTransferKilobytesPerSecond = tab.UploadRateInputField.IntValue).WithScope(_scope);
            tab.DownloadRateInputField.EditingEndedAsObservable()
                .Subscribe(_ => _viewModel.DownloadTransferKilobytesPerSecond = tab.DownloadRateInputField.IntValue).WithScope(_scope);
            // The field follows the view model, so a rate the view model clamps to a new value is
            // written back into the field.
            _viewModel.ObservableForPropertyValue(vm => vm.UploadTransferKilobytesPerSecond)
                .StartWith(_viewModel.UploadTransferKilobytesPerSecond)
                .Subscribe(rate => tab.UploadRateInputField.StringValue = rate.ToString()).WithScope(_scope);
            _viewModel.ObservableForPropertyValue(vm => vm.DownloadTransferKilobytesPerSecond)
                .StartWith(_viewModel.DownloadTransferKilobytesPerSecond)
                .Subscribe(rate => tab.DownloadRateInputField.StringValue = rate.ToString()).WithScope(_scope);
        }

        /// <summary>
        /// The three radio buttons choose the proxy type; the server and port fields take input
        /// only for a manual proxy (the view model clears them when another type is chosen).
        /// </summary>
        private void InitializeProxyTab()
        {
            var tab = _proxyTab;
            // As with bandwidth, a click only sets the type; the subscription below sets all three
            // radios and the fields.
            tab.NoProxyRadioButton.Subscribe(_ => _viewModel.ProxySettingsType = ProxySettingsType.NoProxy).WithScope(_scope);
            tab.AutoDetectRadioButton.Subscribe(_ => _viewModel.ProxySettingsType = ProxySettingsType.AutoDetect).WithScope(_scope);
            tab.ManualRadioButton.Subscribe(_ => _viewModel.ProxySettingsType = ProxySettingsType.Manual).WithScope(_scope);
            _viewModel.ObservableForPropertyValue(vm => vm.ProxySettingsType)
                .StartWith(_viewModel.ProxySettingsType)
                .Subscribe(type =>
                {
                    tab.NoProxyCheck = type == ProxySettingsType.NoProxy;
                    tab.AutoDetectProxyCheck = type == ProxySettingsType.AutoDetect;
                    tab.ManualProxyCheck = type == ProxySettingsType.Manual;
                    // The chained assignment gives Editable and Selectable the same manual flag,
                    // so for the other types the fields can be neither edited nor selected.
                    tab.ProxyServerAddressInputField.Editable = tab.ProxyServerAddressInputField.Selectable = type == ProxySettingsType.Manual;
                    tab.ProxyServerPortInputField.Editable = tab.ProxyServerPortInputField.Selectable = type == ProxySettingsType.Manual;
                }).WithScope(_scope);

            // Address and port go to the view model on every text change, unlike the bandwidth
            // rates.
            tab.ProxyServerAddressInputField.TextChangedAsObservable()
                .Subscribe(_ => _viewModel.IpAddress = tab.ProxyServerAddressInputField.StringValue).WithScope(_scope);
            // Text that does not parse as an int stores null: "8080" gives 8080, while "80a" or an
            // empty field gives null.
            tab.ProxyServerPortInputField.TextChangedAsObservable()
                .Subscribe(_ => _viewModel.PortNumber = int.TryParse(tab.ProxyServerPortInputField.StringValue, out var port) ? port : null)
                .WithScope(_scope);
            // A null address shows as an empty field.
            _viewModel.ObservableForPropertyValue(vm => vm.IpAddress)
                .StartWith(_viewModel.IpAddress)
                .Subscribe(address => tab.ProxyServerAddressInputField.StringValue = address ?? string.Empty).WithScope(_scope);
            // A null port shows as an empty field, else its digits.
            _viewModel.ObservableForPropertyValue(vm => vm.PortNumber)
                .StartWith(_viewModel.PortNumber)
                .Subscribe(port => tab.ProxyServerPortInputField.StringValue = port?.ToString() ?? string.Empty).WithScope(_scope);
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // The bindings and views are released only on a managed dispose; otherwise only the
            // base class runs.
            if (disposing)
            {
                // Disposing the scope first removes the subscriptions before the views they
                // observe are disposed.
                _scope.Dispose();
                // Every tab is disposed here, including the sync tab when it was never added to
                // the tab control.
                _generalTab?.Dispose();
                _backupTab?.Dispose();
                _bandwidthTab?.Dispose();
                _proxyTab?.Dispose();
                _syncTab?.Dispose();
                View?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the casted NSView instance as a PreferencesView
        /// </summary>
        private new PreferencesView View => (PreferencesView)base.View;
    }
}
