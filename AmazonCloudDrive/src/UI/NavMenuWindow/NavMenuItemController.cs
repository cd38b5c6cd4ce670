/*
 * Builds one navigation-menu item view from a MenuItemViewModel and keeps it in step with that
 * view model. The constructor copies the text, tooltip, icon and identifier into a new
 * NavMenuItemView and installs it as the controller's view. Only then does it wire two
 * subscriptions that push later Collapsed and Selected changes onto the view on the main thread.
 * Both subscriptions live in one CompositeDisposable, which Dispose releases before the view
 * itself.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.NavigationMenu;
using Foundation;
using CoreGraphics;
using Amazon.CloudDrive.UI.Controls;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.NavMenuWindow
{
    public class NavMenuItemController : NSViewController
    {
        private CompositeDisposable _scope;
        private readonly MenuItemViewModel _viewModel;

        public NavMenuItemController(MenuItemViewModel viewModel)
        {
            _viewModel = viewModel.ArgNotNull(nameof(viewModel));
            _scope = new CompositeDisposable();

            View = new NavMenuItemView()
            {
                Title = viewModel.Text,
                ToolTip = viewModel.Text,
                Icon = viewModel.Icon,
                Identifier = viewModel.Identifier,
            };
            // The new View property hides the base one, so the view must also be handed to
            // NSViewController here, or AppKit would see no view for this controller.
            base.View = View;
            
            WireEvents();
        }

        public new NavMenuItemView View { get; }

        private void WireEvents()
        {
            // Updates are moved to the main thread because AppKit views may only be changed there.
            _viewModel.ObservableForPropertyValue(x => x.Collapsed)
                                     .ObserveOn(RxApp.MainThreadScheduler)
                                     .Where(_ => View != null)
                                     .Subscribe(enable => { View.Collapsed = enable; })
                                     .WithScope(_scope);

            _viewModel.ObservableForPropertyValue(x => x.Selected)
                                     .ObserveOn(RxApp.MainThreadScheduler)
                                     .Where(_ => View != null)
                                     .Subscribe(enable => { View.Selected = enable; })
                                     .WithScope(_scope);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
               _scope?.Dispose();
               View?.Dispose();
            }

            _scope = null;
            base.Dispose(disposing);
        }
    }
}
