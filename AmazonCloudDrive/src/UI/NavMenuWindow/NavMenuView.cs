/*
 * Lays out the navigation menu as a vertical stack of menu item views, inset 8 points from the top
 * and sides, with a 22 by 22 image button in the bottom-right corner. Each item's click is turned
 * into that item's MenuItemViewModel and pushed through one subject exposed as OnMenuItemClick, so
 * one subscription covers every item. Regular items are appended by CreateAndAddMenuItemButton.
 * The sync item is inserted at a fixed position and removed again through ToggleSyncMenuItem. The
 * collapse button's clicks and image are handled apart from the items.
 */
using AppKit;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.NavigationMenu;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.NavMenuWindow
{
    public class NavMenuView : NSView
    {
        /// <summary>
        /// Stack position for the sync item. NavMenuViewController adds three items in order
        /// (backup, download, settings), so index 2 places the sync item after download and moves
        /// settings to index 3.
        /// </summary>
        private static readonly nuint SyncMenuItemIndex = 2;
        /// <summary>
        /// Shared by every item, the sync item included, so OnMenuItemClick carries the view model
        /// of whichever button was clicked.
        /// </summary>
        private readonly Subject<MenuItemViewModel> _menuItemClick;
        private NSStackView _menuItemStackView;

        private NavMenuItemView _syncMenuItemButton;
        private DriveButton _collapseButton;

        /// <summary>
        /// Kept so RemoveSyncMenuItemButton can take exactly these constraints off the stack view.
        /// </summary>
        private NSLayoutConstraint[] _syncMenuItemConstraints;

        public NavMenuView()
        {
            _menuItemClick = new Subject<MenuItemViewModel>();
            Initialize();
        }

        public IObservable<MenuItemViewModel> OnMenuItemClick => _menuItemClick;
        public IObservable<Unit> CollapseButtonClick => _collapseButton?.AsObservable();

        private void Initialize()
        {
            this.TranslatesAutoresizingMaskIntoConstraints = false;

            this.SetBackgroundColor(Theme.Colors.Background.GetNSColor());

            InitCollapsedButton();
            InitializeMenuItems();
        }

        /// <summary>
        /// Builds the item view through NavMenuItemController, copies the view model's identifier
        /// and collapsed flag onto it, and appends it to the bottom of the stack at the stack's
        /// full width. A null viewModel throws ArgumentNullException.
        /// </summary>
        public void CreateAndAddMenuItemButton(MenuItemViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            var menuItemButton = new NavMenuItemController(viewModel).View;
            menuItemButton.SetIdentifier(viewModel.Identifier);
            menuItemButton.Collapsed = viewModel.Collapsed;
            // Clicks move to the main thread scheduler before the view model is published.
            menuItemButton.ButtonClick
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => _menuItemClick.OnNext(viewModel));

            _menuItemStackView.AddArrangedSubview(menuItemButton);

            _menuItemStackView.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(view1:menuItemButton,
                    attribute1:NSLayoutAttribute.Leading,
                    relation:NSLayoutRelation.Equal,
                    view2:_menuItemStackView,
                    attribute2:NSLayoutAttribute.Leading,
                    multiplier:1,
                    constant:0),

                NSLayoutConstraint.Create(view1:menuItemButton,
                    attribute1:NSLayoutAttribute.Trailing,
                    relation:NSLayoutRelation.Equal,
                    view2:_menuItemStackView,
                    attribute2:NSLayoutAttribute.Trailing,
                    multiplier:1,
                    constant:0)
            });
        }

        /// <summary>
        /// Passing enable as true inserts the sync item built from vm. Passing false removes it and
        /// ignores vm. Either way the view is marked for redraw.
        /// </summary>
        public void ToggleSyncMenuItem(bool enable, [CanBeNull] MenuItemViewModel vm)
        {
            if (enable)
            {
                CreateAndInsertSyncMenuItemButton(vm);
            }
            else
            {
                RemoveSyncMenuItemButton();
            }

            NeedsDisplay = true;
        }

        public void ToggleCollapseButtonImage(bool collapse)
        {
            // A collapsed menu shows the expand icon and an expanded one shows the collapse icon.
            // The sync image set in InitCollapsedButton stays until this is first called.
            _collapseButton.Image = collapse
                ? Images.Assets[ImageType.NavMenuItemExpand]
                : Images.Assets[ImageType.NavMenuItemCollapse];
        }

        private void InitializeMenuItems()
        {
            // Leading alignment and 15-point spacing apply to every item, and each item is also
            // pinned to the stack's leading and trailing edges when it is added.
            _menuItemStackView = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_menuItemStackView),
                Alignment = NSLayoutAttribute.Leading,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Spacing = 15
            };

            AddSubview(_menuItemStackView);

            // No bottom constraint is set, so the stack's height comes from its items.
            AddConstraints(new[]
            {

                NSLayoutConstraint.Create(view1:_menuItemStackView,
                    attribute1:NSLayoutAttribute.Top,
                    relation:NSLayoutRelation.Equal,
                    view2:this,
                    attribute2:NSLayoutAttribute.Top,
                    multiplier:1,
                    constant:8),

                NSLayoutConstraint.Create(view1:_menuItemStackView,
                    attribute1:NSLayoutAttribute.Leading,
                    relation:NSLayoutRelation.Equal,
                    view2:this,
                    attribute2:NSLayoutAttribute.Leading,
                    multiplier:1,
                    constant:8),

                NSLayoutConstraint.Create(view1:_menuItemStackView,
                    attribute1:NSLayoutAttribute.Trailing,
                    relation:NSLayoutRelation.Equal,
                    view2:this,
                    attribute2:NSLayoutAttribute.Trailing,
                    multiplier:1,
                    constant:-8),
            });
        }

        private void InitCollapsedButton()
        {
            _collapseButton = DriveButton.ImageButton(Images.Assets[ImageType.NavMenuItemSync], new CGSize(22, 22));

            AddSubview(_collapseButton);

            // Keeps the collapse button 8 points in from the bottom and trailing edges.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(view1:_collapseButton,
                    attribute1:NSLayoutAttribute.Bottom,
                    relation:NSLayoutRelation.Equal,
                    view2:this,
                    attribute2:NSLayoutAttribute.Bottom,
                    multiplier:1,
                    constant:-8),

                NSLayoutConstraint.Create(view1:_collapseButton,
                    attribute1:NSLayoutAttribute.Trailing,
                    relation:NSLayoutRelation.Equal,
                    view2:this,
                    attribute2:NSLayoutAttribute.Trailing,
                    multiplier:1,
                    constant:-8)
            });
        }

        /// <summary>
        /// Returns early when a sync item already exists, so repeated enable calls add at most one.
        /// </summary>
        private void CreateAndInsertSyncMenuItemButton(MenuItemViewModel vm)
        {
            if (_syncMenuItemButton != null)
            {
                return;
            }

            _syncMenuItemButton = new NavMenuItemController(vm).View;
            _syncMenuItemButton.Collapsed = vm.Collapsed;
            _syncMenuItemButton.ButtonClick
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => _menuItemClick.OnNext(vm));

            _menuItemStackView.InsertView(_syncMenuItemButton, SyncMenuItemIndex, NSStackViewGravity.Top);

            _menuItemStackView.AddConstraints(this._syncMenuItemConstraints = new[]
            {
                NSLayoutConstraint.Create(view1:_syncMenuItemButton,
                    attribute1:NSLayoutAttribute.Leading,
                    relation:NSLayoutRelation.Equal,
                    view2:_menuItemStackView,
                    attribute2:NSLayoutAttribute.Leading,
                    multiplier:1,
                    constant:0),

                NSLayoutConstraint.Create(view1:_syncMenuItemButton,
                    attribute1:NSLayoutAttribute.Trailing,
                    relation:NSLayoutRelation.Equal,
                    view2:_menuItemStackView,
                    attribute2:NSLayoutAttribute.Trailing,
                    multiplier:1,
                    constant:0)
            });
        }

        private void RemoveSyncMenuItemButton()
        {
            if (_syncMenuItemButton == null)
            {
                return;
            }

            // The constraints come off before RemoveView, so none of them still refers to the
            // removed item.
            if (_syncMenuItemConstraints != null)
            {
                _menuItemStackView.RemoveConstraints(_syncMenuItemConstraints);
            }

            _menuItemStackView.RemoveView(_syncMenuItemButton);
            // The view is disposed and the field cleared, so a later enable builds a fresh item.
            _syncMenuItemButton?.Dispose();
            _syncMenuItemButton = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes each view in the stack, clears the stack and then disposes the stack
                // itself.
                foreach (var subview in _menuItemStackView.Subviews)
                {
                    subview?.Dispose();
                }

                _menuItemStackView.RemoveAllSubviews();

                _menuItemStackView?.Dispose();
            }

            _menuItemStackView = null;
            base.Dispose(disposing);
        }
    }
}
