/*
 * Wraps a BackupScreenView in a DriveTabItemView and decides which view the screen shows after its
 * quick view. The constructor creates the tab view and the screen, initializes the screen and pins
 * it to every edge, and only then starts the subscription. WireEvents merges changes of the
 * aggregated backup transfer state and of the selected item into one stream. Each event re-reads
 * both current values and picks the empty-state, details or blank view, so it does not matter
 * which source fired.
 */
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Helpers;
using Splat;
using ReactiveUI;
using System;
using System.Reactive.Linq;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup
{
    public class BackupScreenViewController : NSViewController
    {
        public BackupScreenViewController(BackupScreenViewModel backupScreenViewModel)
        {
            backupScreenViewModel = backupScreenViewModel.IfNull(nameof(backupScreenViewModel));
            this._driveWindowViewModel = Locator.Current.GetService<DriveWindowViewModel>();

            View = new DriveTabItemView();
            this._backupScreen = new BackupScreenView();

            Initialize(backupScreenViewModel);
            this._subscription = WireEvents(backupScreenViewModel);
        }

        public BackupScreenView BackupScreenView => this._backupScreen;

        private IDisposable WireEvents(BackupScreenViewModel backupScreenViewModel)
        {
            // ToUnit drops the payloads, so each event is only a signal to re-evaluate the current
            // state.
            return Observable.Merge(
                    backupScreenViewModel.GlobalBackupTransferState.ObservableForPropertyValue(x =>
                        x.AggregatedBackupTransferState).ToUnit(),

                    backupScreenViewModel.BackupItemsViewModel.ObservableForPropertyValue(x => x.SelectedItem).ToUnit()
                )
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    if (backupScreenViewModel.GlobalBackupTransferState.AggregatedBackupTransferState ==
                        AggregatedBackupTransferState.NoBackups)
                    {
                        //At the first time the progress card loads, it sends out a notif before anything has loaded yet
                        //We would like at least one card to be loaded first so that we can display a non blank, proper screen 
                        //If we don't do this, screen will always load as empty state without breadcrumbs and settings button
                        this._backupScreen.ShowEmptyStateView(backupScreenViewModel.EmptyBackupStateViewModel);
                    }
                    else if (this._driveWindowViewModel.EnableCXUploadSimplification && 
                             backupScreenViewModel.GlobalBackupTransferState.AggregatedBackupTransferState ==
                                AggregatedBackupTransferState.OneTimeBackups)
                    {
                        //ignore - no one time flow
                        this._backupScreen.ShowEmptyStateView(backupScreenViewModel.EmptyBackupStateViewModel);
                    }
                    else if (backupScreenViewModel.BackupItemsViewModel.SelectedItem != null)
                    {
                        // Reached when the state is not NoBackups, is not OneTimeBackups while the
                        // flag is on, and an item is selected. For example, with the flag off, a
                        // state of OneTimeBackups and a one-time item selected, the one-time
                        // details are shown. With the flag on, the same state shows the
                        // empty-state view instead.
                        this._backupScreen.ShowDetailsView(backupScreenViewModel.BackupItemsViewModel);
                    }
                    else
                    {
                        //if no selected item, i.e., first time loads and haven't selected any item from the left-nav, render blank view
                        this._backupScreen.ShowBlankView();
                    }
                });
        }

        private void Initialize(BackupScreenViewModel backupScreenViewModel)
        {
            this._backupScreen.Initialize(backupScreenViewModel);

            View.AddSubview(this._backupScreen);

            // The screen is pinned to all four edges of the tab view.
            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(this._backupScreen, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(this._backupScreen, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(this._backupScreen, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(this._backupScreen, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, View, NSLayoutAttribute.Bottom, 1, 0)
            });
        }

        protected override void Dispose(bool disposing)
        {
            // Only managed disposal releases the screen, the subscription and the tab view; the
            // base class handles the rest.
            if (disposing)
            {
                this._backupScreen?.Dispose();
                this._subscription?.Dispose();
                View?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both fields are assigned in the constructor and never replaced.
        /// </summary>
        [NotNull] private readonly IDisposable _subscription;
        [NotNull] private readonly BackupScreenView _backupScreen;
        private DriveWindowViewModel _driveWindowViewModel;
    }
}
