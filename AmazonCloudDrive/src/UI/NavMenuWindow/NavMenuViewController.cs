/*
 * Connects a MenuViewModel to a NavMenuView. It builds the view with backup, download and settings
 * items in that order, runs the view model's commands on clicks, and updates the view when
 * SyncItem or Collapsed changes. Every subscription is registered in one CompositeDisposable,
 * which Dispose releases together with the view.
 */
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.NavigationMenu;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Amazon.CloudDrive.UI.NavMenuWindow
{
    public class NavMenuViewController : NSViewController
    {
        private MenuViewModel _viewModel;
        private CompositeDisposable _scope;

        public NavMenuViewController(MenuViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }
            _viewModel = viewModel;

            View = new NavMenuView();
            View.CreateAndAddMenuItemButton(_viewModel.BackupItem);
            View.CreateAndAddMenuItemButton(_viewModel.DownloadItem);
            View.CreateAndAddMenuItemButton(_viewModel.SettingsItem);
            // The View property hides the base one with the NavMenuView type, so the base View is
            // assigned as well to make the controller show this menu.
            base.View = View;
            // The scope has to exist before the Wire methods run, because each subscription is
            // added to it.
            _scope = new CompositeDisposable();
            WireEvents();
            WireClickEvents();
        }

        public new NavMenuView View { get; }

        private void WireClickEvents()
        {
            // A click on any item runs that item's own ShowTabCommand, with null as the parameter.
            View.OnMenuItemClick
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(vm => vm.ShowTabCommand.Execute(null))
                .WithScope(_scope);

            // The collapse button only runs the view model's ToggleCollapsedCommand. Its icon
            // changes through the Collapsed subscription in WireEvents.
            View.CollapseButtonClick
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => _viewModel.ToggleCollapsedCommand.Execute(null))
                .WithScope(_scope);
        }

        private void WireEvents()
        {
            // Reads SyncItem from the view model at handling time rather than using the emitted
            // value.
            _viewModel.ObservableForPropertyValue(x => x.SyncItem)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => OnSyncItemChanged(_viewModel.SyncItem))
                .WithScope(_scope);

            // Makes the same ToggleSyncMenuItem call from the emitted value. The guards in
            // NavMenuView make a repeated insert or remove return early, so no duplicate item
            // appears.
            _viewModel.ObservableForPropertyValue(x => x.SyncItem)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(item => View.ToggleSyncMenuItem(enable: item != null, vm: item))
                .WithScope(_scope);

            // Passing Collapsed as true shows the expand icon and false shows the collapse icon.
            _viewModel.ObservableForPropertyValue(x => x.Collapsed)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(collapse => View.ToggleCollapseButtonImage(collapse))
                .WithScope(_scope);
        }

        private void OnSyncItemChanged(MenuItemViewModel syncItem)
        {
            View.ToggleSyncMenuItem(enable: syncItem != null, vm: syncItem);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                View?.Dispose();
                _scope?.Dispose();
            }

            _scope = null;
            base.Dispose(disposing);
        }
    }
}
