/*
 * Builds the drive window's navigation menu and keeps it in step with the app. The constructor
 * makes the backup, download and settings entries; the sync entry is created or dropped as sync
 * turns on or off, fed by the merged app status and customer settings streams. Entry commands only
 * publish intents through the event service. Collapsed is pushed to each present entry and saved
 * to the customer settings, SelectedScreen marks the matching entry, and Dispose ends the sync
 * subscription.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.NavigationMenu
{
    /// <summary>
    /// The drive window's navigation menu: backup, download and settings entries, a sync entry
    /// while sync is enabled, the selected screen and the collapsed state, which is kept in the
    /// customer settings.
    /// </summary>
    public class MenuViewModel : ReactiveLiteObject
    {
        private readonly ICustomerSettings _customerSettings;
        private readonly IEventService _eventService;
        private readonly IDisposable _subscription;
        /// <summary>
        /// Null while sync is off; a fresh item is built each time sync turns back on.
        /// </summary>
        private MenuItemViewModel _syncItem;
        private bool _collapsed;
        private Screen _selectedScreen;

        public MenuViewModel(IEventService eventService, ICustomerSettings customerSettings, IAppSettings appSettings, IAppStatus appStatus)
        {
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (appStatus == null) throw new ArgumentNullException(nameof(appStatus));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));

            BackupItem = CreateScreenItem(nameof(BackupItem), Strings.clouddrive_desktop_navigationMenu_backup, ImageType.NavMenuItemBackup, Screen.Backup);
            DownloadItem = CreateScreenItem(nameof(DownloadItem), Strings.clouddrive_desktop_navigationMenu_download, ImageType.NavMenuItemDownload, Screen.Restore);
            SettingsItem = new MenuItemViewModel(nameof(SettingsItem), Strings.clouddrive_desktop_navigationMenu_setttings, ImageType.NavMenuItemSettings,
                new DelegateCommand(_ => _eventService.Publish(new ShowPreferencesIntent()), _ => true));
            // Goes through the Collapsed setter, so a toggle is also saved and pushed to the
            // entries.
            ToggleCollapsedCommand = new DelegateCommand(_ => Collapsed = !Collapsed, _ => true);

            // A saved choice wins, else the app default; as the setter always writes back, the
            // default is stored from then on. SyncItem does not exist yet, so this reaches only
            // the other three entries.
            Collapsed = customerSettings.ShouldCollapseNavigationMenu ?? appSettings.DefaultShouldCollapseNavigationMenu;
            // Runs after Collapsed is set so that a sync item made here copies the restored state;
            // the subscription below then handles later switches.
            UpdateSyncItem(appStatus.IsSyncEnabled);
            // The customer's settings tell when sync is turned on or off; the status may not change then.
            _subscription = appStatus.Changed
                .Select(status => status.IsSyncEnabled)
                .Merge(customerSettings.Changed.Select(settings => settings.AppMode.HasFlag(AppMode.Sync)))
                .DistinctUntilChanged()
                .Subscribe(UpdateSyncItem);
        }

        public MenuItemViewModel BackupItem { get; }

        public MenuItemViewModel DownloadItem { get; }

        public MenuItemViewModel SettingsItem { get; }

        /// <summary>
        /// Null while sync is not enabled.
        /// </summary>
        public MenuItemViewModel SyncItem
        {
            get => _syncItem;
            private set => RaiseAndSetIfChanged(ref _syncItem, value);
        }

        public ICommand ToggleCollapsedCommand { get; }

        /// <summary>
        /// Collapses or expands every entry and keeps the choice for the next window.
        /// </summary>
        public bool Collapsed
        {
            get => _collapsed;
            set
            {
                // The steps below run even when the value is unchanged, so settings are written on
                // every set.
                RaiseAndSetIfChanged(ref _collapsed, value);
                _customerSettings.ShouldCollapseNavigationMenu = value;
                foreach (var item in Items)
                {
                    item.Collapsed = value;
                }
            }
        }

        /// <summary>
        /// Marks the entry of the screen the drive window shows as selected.
        /// </summary>
        public Screen SelectedScreen
        {
            get => _selectedScreen;
            set
            {
                RaiseAndSetIfChanged(ref _selectedScreen, value);
                BackupItem.Selected = value == Screen.Backup;
                DownloadItem.Selected = value == Screen.Restore;
                if (SyncItem != null)
                {
                    SyncItem.Selected = value == Screen.Sync;
                }
            }
        }

        /// <summary>
        /// Built anew on each read, in the order backup, download, sync, settings, leaving out a
        /// null sync entry.
        /// </summary>
        private MenuItemViewModel[] Items => new[] { BackupItem, DownloadItem, SyncItem, SettingsItem }.Where(item => item != null).ToArray();

        private MenuItemViewModel CreateScreenItem(string identifier, string text, ImageType icon, Screen screen)
        {
            // The screen is captured per item, so each click publishes a drive window intent for
            // its own screen, marked as launched from the nav menu.
            return new MenuItemViewModel(identifier, text, icon,
                new DelegateCommand(_ => _eventService.Publish(new ShowDriveWindowIntent(screen, DriveWindowLaunchSource.FromNavMenu)), _ => true));
        }

        private void UpdateSyncItem(bool syncEnabled)
        {
            // Disabling drops the item outright; a later enable builds a new one.
            if (!syncEnabled)
            {
                SyncItem = null;
                return;
            }

            // A repeated enabled value, such as the first stream value after construction while
            // sync was already on, keeps the existing item.
            if (SyncItem == null)
            {
                SyncItem = CreateScreenItem(nameof(SyncItem), Strings.clouddrive_desktop_navigationMenu_sync, ImageType.NavMenuItemSync, Screen.Sync);
                // A new item copies the collapsed and selected state, since the Collapsed and
                // SelectedScreen setters only reached the items present at the time.
                SyncItem.Collapsed = Collapsed;
                SyncItem.Selected = SelectedScreen == Screen.Sync;
            }
        }

        protected override void Dispose(bool disposing)
        {
            _subscription?.Dispose();
            base.Dispose(disposing);
        }
    }
}
