using System;
using System.Reactive.Disposables;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    /// <summary>
    /// Controller for Preferences Window.
    /// </summary>
    public class PreferencesViewController : NSViewController
    {
        private readonly CompositeDisposable _scope;
        private readonly PreferencesViewModel _viewModel;
        private GeneralPreferencesTabView _generalTab;
        private BackupPreferencesTabView _backupTab;
        private BandwidthPreferencesTabView _bandwidthTab;
        private ProxyPreferencesTabView _proxyTab;
        private SyncPreferencesTabView _syncTab;

        /// <summary>
        /// Initializes a new instance of the <see cref="PreferencesViewController"/> class.
        /// </summary>
        /// <param name="viewModel">The view model associated with the view controller.</param>
        /// <exception cref="ArgumentNullException">Thrown when the viewModel parameter is null.</exception>
        public PreferencesViewController(PreferencesViewModel viewModel)
        {
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            base.View = new PreferencesView();

            _generalTab = new GeneralPreferencesTabView();
            _backupTab = new BackupPreferencesTabView();
            _bandwidthTab = new BandwidthPreferencesTabView();
            _proxyTab = new ProxyPreferencesTabView();
            _syncTab = new SyncPreferencesTabView();

            View.TabControl.Add(_generalTab);
            View.TabControl.Add(_backupTab);
            View.TabControl.Add(_bandwidthTab);
            View.TabControl.Add(_proxyTab);
            // The view model hides the Sync tab for users who never used it, or who were migrated.
            if (_viewModel.ShowSyncTab)
            {
                View.TabControl.Add(_syncTab);
            }

            // Created before Initialize because every subscription made there is added to this
            // scope.
            _scope = new CompositeDisposable();
            Initialize();
        }

        /// <summary>
        /// Shows the view model values in the tabs and wires the controls back to the view model.
        /// </summary>
        protected void Initialize()
        {
            _generalTab.SetCustomerName(_viewModel.CustomerName);
            _generalTab.SetCustomerIdentifier(_viewModel.CustomerEmail);
            _generalTab.StartOnStartup = _viewModel.AutoStartEnabled;
            _generalTab.IncludeHiddenFiles = !_viewModel.ExcludeHiddenFiles;
            _generalTab.EnableAutoConnect = _viewModel.EnableAutoConnect;
            _generalTab.EnableNotificationBadging = _viewModel.EnableNotificationBadging;
            _generalTab.FilterOutPotientialDuplicatesFromApplePhotosLibrary = _viewModel.FilterOutPotientialDuplicatesFromApplePhotosLibrary;

            _generalTab.StartOnStartupCheck.Subscribe(_ => _viewModel.AutoStartEnabled = _generalTab.StartOnStartup).WithScope(_scope);
            _generalTab.IncludeHiddenFilesCheck.Subscribe(_ => _viewModel.ExcludeHiddenFiles = !_generalTab.IncludeHiddenFiles).WithScope(_scope);
            _generalTab.EnableExternalDriveCheck.Subscribe(_ => _viewModel.EnableAutoConnect = _generalTab.EnableAutoConnect).WithScope(_scope);
            _generalTab.EnableNotificationBadgingCheck.Subscribe(_ => _viewModel.EnableNotificationBadging = _generalTab.EnableNotificationBadging).WithScope(_scope);
            _generalTab.FilterOutPotientialDuplicatesFromApplePhotosLibraryCheck.Subscribe(_ => _viewModel.FilterOutPotientialDuplicatesFromApplePhotosLibrary = _generalTab.FilterOutPotientialDuplicatesFromApplePhotosLibrary).WithScope(_scope);

            _syncTab.ExcludeNewCloudFolders = _viewModel.ExcludeNewCloudFolders;
            _syncTab.ExcludeNewCloudFoldersObservable.Subscribe(_ => _viewModel.ExcludeNewCloudFolders = _syncTab.ExcludeNewCloudFolders).WithScope(_scope);

            // OK applies the changes through the preferences intent, whose handler also closes
            // the window; Cancel only closes it, so nothing is saved.
            View.OkButton.AsObservable()
                .PublishIntent(() => new PreferencesActionIntent(CloseAction.ApplyAndClose, _viewModel))
                .WithScope(_scope);
            View.CancelButton.AsObservable()
                .PublishIntent(() => new PreferencesActionIntent(CloseAction.Close, _viewModel))
                .WithScope(_scope);
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the scope first removes the subscriptions before the views they
                // observe are disposed.
                _scope.Dispose();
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
