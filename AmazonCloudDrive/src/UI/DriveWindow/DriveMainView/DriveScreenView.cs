/*
 * Builds a view that fills itself with a tab view holding three screens, each the root view of a
 * controller made from its own part of the window's view model. The constructor rejects a null
 * view model, then sets up the tab view before adding content, because content is added to that
 * tab view. SelectScreen then switches the visible item and records the choice, and Dispose
 * releases the items, controllers and tab view.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.Restore;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.Sync;
using Amazon.CloudDrive.UI.SyncWindow.SyncStatusWindow;

using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView
{
    /// <summary>
    /// Holds the backup, restore and sync screens as borderless tab items, so screens are switched
    /// only in code.
    /// </summary>
    public class DriveScreenView : NSView
    {
        /// <summary>
        /// Read only while the screens are built, to hand each controller its own view model.
        /// </summary>
        private readonly DriveWindowViewModel _viewModel;

        private NSTabView _screenView;
        private NSTabViewItem _backupScreen;
        private BackupScreenViewController _backupScreenController;

        private NSTabViewItem _downloadScreen;
        private RestoreTabItemViewController _downloadScreenController;

        private NSTabViewItem _syncScreen;
        private SyncStatusViewController _syncScreenController;

        public DriveScreenView(DriveWindowViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            // This view is placed with Auto Layout by its container, just as the inner tab view is
            // placed by constraints below.
            TranslatesAutoresizingMaskIntoConstraints = false;
            _viewModel = viewModel;
            // This call must come first: CreateScreenViewContent adds items to _screenView, which
            // is still null before InitScreenView runs.
            InitScreenView();
            CreateScreenViewContent();
        }

        /// <summary>
        /// The constructor never calls SelectScreen, so this holds default(Screen) until the first
        /// call, whatever the tab view shows meanwhile.
        /// </summary>
        public Screen SelectedScreen { get; private set; }

        public BackupScreenViewController BackupScreenViewController => _backupScreenController;

        /// <summary>
        /// An unknown screen value falls back to the backup tab, but SelectedScreen still records
        /// the requested value.
        /// </summary>
        public void SelectScreen(Screen screenType)
        {
            // The restore screen is held in the field named _downloadScreen, so Screen.Restore
            // maps to that item below.
            var screen = _backupScreen;
            switch (screenType)
            {
                case Screen.Backup:
                    screen = _backupScreen;
                    break;
                case Screen.Restore:
                    screen = _downloadScreen;
                    break;
                case Screen.Sync:
                    screen = _syncScreen;
                    break;
            }
            // Selection goes by item reference, so it does not depend on the order in which the
            // items were added.
            _screenView.Select(screen);
            SelectedScreen = screenType;
        }

        private void InitScreenView()
        {
            _screenView = new NSTabView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                TabViewType = NSTabViewType.NSNoTabsNoBorder,
                Identifier = "MainView"
            };
            AddSubview(_screenView);
            // The four edge constraints make the tab view exactly fill this view, so every screen
            // resizes with it.
            AddConstraints(new[]
            {
                _screenView.SameTopAs(this),
                _screenView.SameLeadingAs(this),
                _screenView.SameTrailingAs(this),
                _screenView.SameBottomAs(this)
            });
        }

        private void CreateScreenViewContent()
        {
            // Reading each controller's View property loads its view here, so every tab item has
            // content as soon as it is created.
            _backupScreenController = new BackupScreenViewController(_viewModel.BackupScreenViewModel);
            _backupScreen = new NSTabViewItem()
            {
                View = _backupScreenController.View
            };

            _downloadScreenController = new RestoreTabItemViewController(_viewModel.RestoreTabViewModel);
            _downloadScreen = new NSTabViewItem()
            {
                View = _downloadScreenController.View
            };

            _syncScreenController = new SyncStatusViewController(_viewModel.SyncTabViewModel);
            _syncScreen = new NSTabViewItem()
            {
                View = _syncScreenController.View
            };

            // Insertion order decides tab indices; selection here always goes by item reference,
            // not by index.
            _screenView.Add(_downloadScreen);
            _screenView.Add(_syncScreen);
            _screenView.Add(_backupScreen);
        }

        /// <summary>
        /// Items and their controllers are disposed only when disposing is true, but the fields are
        /// cleared in both cases so nothing is reached after finalization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each tab item is disposed just before its controller, and the tab view that
                // holds them is disposed last.
                _downloadScreen?.Dispose();
                _downloadScreenController?.Dispose();
                _backupScreen?.Dispose();
                _backupScreenController?.Dispose();
                _syncScreen?.Dispose();
                _syncScreenController?.Dispose();
                _screenView?.Dispose();
            }

            _downloadScreen = null;
            _downloadScreenController = null;
            _backupScreen = null;
            _backupScreenController = null;
            _syncScreen = null;
            _syncScreenController = null;
            _screenView = null;

            // The base class is called last, after every field has been released and cleared.
            base.Dispose(disposing);
        }
    }
}
