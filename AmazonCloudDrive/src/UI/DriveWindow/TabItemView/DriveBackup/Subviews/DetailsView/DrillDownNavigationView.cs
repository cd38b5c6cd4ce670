/*
 * Builds a horizontal breadcrumb bar for a folder tree. It shows at most three levels, ending at
 * the selected node. Caret controls sit between the levels and pop up menus of the other child
 * folders. When deeper ancestors are hidden, a leading overflow button lists them. The public
 * RefreshNavigation tears down the previous controls, collects the visible chain into a stack and
 * builds the overflow part before the crumbs, so the overflow sits leftmost. The lists of created
 * views and menu items are shared state: RefreshHeaderIcons walks them to swap icon variants, and
 * Dispose releases them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using AppKit;
using CoreGraphics;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Utilities;
using Serilog.Events;



namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView
{
    public class DrillDownNavigationView : NSStackView
    {
        /// <summary>
        /// Both icon sizes are 24x24. The open size also sets the width and height constraints of
        /// each crumb icon, so changing it resizes the crumbs as well.
        /// </summary>
        private static readonly CGSize OpenFolderCGSize = new(24, 24);
        private static readonly CGSize ClosedFolderCGSize = new(24, 24);

        /// <summary>
        /// Loaded and resized once per process and shared by every instance of the bar.
        /// </summary>
        private static readonly NSImage OpenFolder = Images.Assets[ImageType.OpenFolderMac].Resize(OpenFolderCGSize);
        private static readonly NSImage ClosedFolder = Images.Assets[ImageType.ClosedFolderMac].Resize(ClosedFolderCGSize);

        /// <summary>
        /// Variants picked by RefreshHeaderIcons when its flag is true.
        /// </summary>
        private static readonly NSImage OpenFolderAutoUpdate = Images.Assets[ImageType.OpenFolderMacAutoUpdate].Resize(OpenFolderCGSize);
        private static readonly NSImage ClosedFolderAutoUpdate = Images.Assets[ImageType.ClosedFolderMacAutoUpdate].Resize(ClosedFolderCGSize);

        private static readonly nfloat SpacingFolderIconPath = 8;
        private static readonly nfloat CaretWidth = 20;
        private static readonly nfloat MenuItemHeight = 40;
        private static readonly nfloat MenuCornerRadius = 4;
        private static readonly nfloat MenuItemFontSize = 15;
        private static readonly nfloat MenuItemSpacing = 8;

        private static readonly NSFont Font15 = UIExtensions.GetEmberFontOrDefault(15, UIExtensions.FontWeight.Regular);
        private static readonly NSFont Font15Bold = UIExtensions.GetEmberFontOrDefault(15, UIExtensions.FontWeight.Bold);
        private static readonly NSColor PrimaryColor = UIExtensions.GetNSColor(Theme.Colors.Primary);
        private static readonly NSColor Secondary1Color = UIExtensions.GetNSColor(Theme.Colors.Secondary1);

        /// <summary>
        /// Caps the visible crumbs. For a chain A&gt;B&gt;C&gt;D&gt;E with E selected, the bar
        /// shows C &gt; D &gt; E and the overflow menu lists the Parents of C.
        /// </summary>
        private const int MaxPathDepthLevel = 3;

        /// <summary>
        /// Non-null only while the overflow part is shown; RefreshOverflowNavigation recreates or
        /// clears both on each refresh.
        /// </summary>
        private DriveButton _overflowButton;
        private NSImageView _rightCaret;
        /// <summary>
        /// Holds the overflow menu and every caret menu, so a refresh or Dispose can release them
        /// all.
        /// </summary>
        private List<CustomPopupMenu> _breadCrumbMenus;

        #region native references
        /// <summary>
        /// References kept so RefreshHeaderIcons can reach every icon after the build; all stay
        /// null until the first RefreshNavigation.
        /// </summary>
        private List<CustomPopupMenuItem> _overflowMenuItems;
        private List<CustomPopupMenuItem> _breadCrumbMenuItems;
        private List<NSImageView> _folderImages;
        private List<NSTextField> _folderNames;
        private List<NSStackView> _stackViews;
        private List<NSImageView> _caretViews;

        #endregion

        /// <summary>
        /// Spacing is zero because the crumbs and caret controls supply their own widths and inner
        /// spacing.
        /// </summary>
        public DrillDownNavigationView()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            Orientation = NSUserInterfaceLayoutOrientation.Horizontal;
            Spacing = 0;
            Distribution = NSStackViewDistribution.FillProportionally;
        }

        /// <summary>
        /// A null selectedNode gives an empty path, so the bar is left with no subviews. A null
        /// command throws before anything is torn down.
        /// </summary>
        public void RefreshNavigation([CanBeNull] AutoSaveFolderNode selectedNode, ICommand navigationCommand)
        {
            if (navigationCommand == null) { throw new ArgumentNullException(nameof(navigationCommand), "[NullGuard] navigationCommand is null."); }

            // Clear the current layout
            this.RemoveAllSubviews();
            // Each build adds its constraints to this view, so they must be dropped here or they
            // would pile up across refreshes.
            RemoveConstraints(Constraints);
            _breadCrumbMenus?.ForEach(menu => {
                menu?.Dispose();
            });
            _breadCrumbMenus = new List<CustomPopupMenu>();
            _stackViews?.ForEach(stack => stack?.Dispose());
            _stackViews = new List<NSStackView>();
            _folderImages?.ForEach(image => image?.Dispose());
            _folderImages = new List<NSImageView>();
            _folderNames?.ForEach(name => name?.Dispose());
            _folderNames = new List<NSTextField>();
            _caretViews?.ForEach(caret => caret?.Dispose());
            _caretViews = new List<NSImageView>();

            // Fresh lists so that RefreshHeaderIcons only touches the items of the current build.
            _breadCrumbMenuItems = new List<CustomPopupMenuItem>();
            _overflowMenuItems = new List<CustomPopupMenuItem>();

            // Calculate the path push into the stack
            var path = new Stack<AutoSaveFolderNode>();
            // Walks up through Parent and pushes each node, so the shallowest shown node ends on
            // top. For A>B>C>D>E with E selected, it pushes E, D and C, stops at the cap, and Peek
            // returns C.
            for (AutoSaveFolderNode current = selectedNode; current != null && path.Count < MaxPathDepthLevel; current = current.Parent)
            {
                path.Push(current);
            }

            // Build UI
            RefreshOverflowNavigation(path, navigationCommand);
            // Must run after the overflow pass, which only peeks, because this pass empties the
            // stack by popping.
            RefreshNavigation(path, navigationCommand); 
        }

        /// <summary>
        /// Swaps between plain and auto-update icons without rebuilding. Crumb icons and overflow
        /// items take the open folder, while caret-menu items take the closed folder, matching how
        /// they were built. Before any refresh the lists are null and nothing changes.
        /// </summary>
        public void RefreshHeaderIcons(bool isIntervalOptionImmediate)
        {
            var openFolder = isIntervalOptionImmediate ? OpenFolderAutoUpdate : OpenFolder;
            var closedFolder = isIntervalOptionImmediate ? ClosedFolderAutoUpdate : ClosedFolder;

            _folderImages?.ForEach(image =>
            {
                image.Image = openFolder;
            });

            _breadCrumbMenuItems?.ForEach(menuItem =>
            {
                menuItem.Image.Image = closedFolder;
            });

            _overflowMenuItems?.ForEach(menuItem =>
            {
                menuItem.Image.Image = openFolder;
            });

            NeedsDisplay = true;
        }

        /// <summary>
        /// Drops any previous overflow controls first, so nothing stale stays when the new path
        /// needs no overflow.
        /// </summary>
        private void RefreshOverflowNavigation(Stack<AutoSaveFolderNode> path, ICommand navigationCommand)
        {
            _overflowButton?.RemoveFromSuperview();
            _overflowButton?.Dispose();
            _overflowButton = null;
            _rightCaret?.RemoveFromSuperview();
            _rightCaret?.Dispose();
            _rightCaret = null;

            // Fewer than three nodes means the walk reached the root before the cap, so nothing is
            // hidden.
            if (path.Count < MaxPathDepthLevel) { return;  }    // if the count is smaller than the max depth level... no overflow needed
            // Exactly three nodes whose top has no Parents also hides nothing, so no overflow
            // button is shown.
            if (!path.Peek().Parents.Any()) { return; }   // The next parent does not exist
            
            _overflowButton = DriveButton.ImageButton(Images.Assets[ImageType.ThreeHorizontalDotsGray], new CGSize(24, 24));
            _overflowButton.HoverBackgroundColor = Theme.Colors.Secondary5.GetNSColor();
            _overflowButton.ActiveBackgroundColor = Theme.Colors.Secondary4.GetNSColor();
            _overflowButton.HorizontalPadding = 4;

            var caretStack = CreateCaretControl();
            // CreateCaretControl puts the caret image at index 0. All three background colours
            // match the bar because this caret gets no click handler.
            _rightCaret = (NSImageView)caretStack.Subviews[0];
            caretStack.DefaultBackgroundColor = Theme.Colors.Background.GetNSColor();
            caretStack.ClickBackgroundColor = Theme.Colors.Background.GetNSColor();
            caretStack.HoverBackgroundColor = Theme.Colors.Background.GetNSColor();            
            _stackViews.Add(caretStack);

            AddArrangedSubview(_overflowButton);
            AddArrangedSubview(caretStack);

            // Makes the overflow button as tall as the bar.
            AddConstraints(new[]
            {
                _overflowButton.SameHeightAs(this)
            });

            var menu = new CustomPopupMenu()
            {
                CornerRadius = MenuCornerRadius,
                VerticalSpacing = 0
            };

            // Each ancestor of the top visible crumb becomes one menu item, in the order Parents
            // yields them.
            var parents = path.Peek().Parents;

            foreach (var node in parents)
            {
                var item = new CustomPopupMenuItem(OpenFolder, node.FriendlyName, (_, _) =>
                {
                    // The foreach variable is fresh on each pass, so each item's lambda navigates
                    // to its own node.
                    navigationCommand?.Execute(node);
                })
                {
                    Height = MenuItemHeight,
                    Spacing = MenuItemSpacing,
                    CornerRadius = 0,
                    FontSize = MenuItemFontSize
                };

                menu.AddItem(item);
                _overflowMenuItems.Add(item);
            }           

            _overflowButton.Activated += (_, _) =>
            {
                // The menu is anchored to the whole bar, not to the button.
                menu.PopUpMenu(this);
            };

            // Kept in the shared menu list so the next refresh or Dispose releases it.
            _breadCrumbMenus.Add(menu);
        }

        /// <summary>
        /// Pops the stack from the shallowest node to the selected one and appends each as a crumb,
        /// which leaves the stack empty.
        /// </summary>
        private void RefreshNavigation(Stack<AutoSaveFolderNode> path, ICommand navigationCommand)
        {
            while (path.Count > 0)
            {
                var element = path.Pop();
                // The last node popped is the originally selected one, so only it is drawn bold in
                // the primary colour.
                var isSelected = path.Count == 0;

                var folderImage = new NSImageView
                {
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Identifier = "BackupDetailsView_NavigationFolder_Icon",
                    Image = OpenFolder
                };

                var folderName = UIExtensions.NewInstruction(element.FriendlyName);

                folderName.Identifier = "BackupDetailsView_NavigationFolder_Text";
                folderName.Font = isSelected ? Font15Bold : Font15;
                folderName.TextColor = isSelected ? PrimaryColor : Secondary1Color;
                // With 601 against 600, the other names truncate before the selected one when
                // width runs short.
                folderName.SetContentCompressionResistancePriority(isSelected ? 601 : 600, NSLayoutConstraintOrientation.Horizontal);
                folderName.ToolTip = "";

                var view = new StackView
                {
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    WantsLayer = true,
                    Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                    Identifier = "FriendlyName",
                    Spacing = SpacingFolderIconPath,
                    DefaultBackgroundColor = NSColor.Clear
                };
                view.SetViews(new NSView[] { folderImage, folderName }, NSStackViewGravity.Leading);

                view.Click += (_, _) =>
                {
                    // Each crumb click records a metric before navigating, including a click on
                    // the already selected crumb.
                    App.AddHealthMetric(HealthMetrics.CXSimplification.ClickBreadcrumbNavigationItem, 1, level: LogEventLevel.Information);
                    navigationCommand?.Execute(element);
                };

                view.MouseEnter += (_, _) =>
                {
                    folderName.TextColor = PrimaryColor;
                };

                view.MouseExit += (_, _) =>
                {
                    // Restores the colour set at build time, so the selected crumb keeps the
                    // primary colour after hover.
                    folderName.TextColor = isSelected ? PrimaryColor : Secondary1Color;
                };

                _folderImages.Add(folderImage);
                _folderNames.Add(folderName);
                _stackViews.Add(view);

                AddArrangedSubview(view);

                // The 80-point minimum keeps short names from collapsing. The top and bottom
                // constraints make each crumb span the bar's full height.
                AddConstraints(new[]
                {
                    folderImage.WithWidth(OpenFolderCGSize.Width),
                    folderImage.WithHeight(OpenFolderCGSize.Height),
                    view.WithWidth(80).OrGreaterThan(),
                    view.SameTopAs(this),
                    view.SameBottomAs(this)
                });

                // A caret follows every crumb except the last one.
                if (path.Any())
                {
                    var caretStack = CreateCaretControl();

                    AddArrangedSubview(caretStack);

                    AddConstraints(new[]
                    {
                        caretStack.WithWidth(CaretWidth),
                        caretStack.SameTopAs(this),
                        caretStack.SameBottomAs(this),
                    });

                    _stackViews.Add(caretStack);

                    _caretViews.Add((NSImageView)caretStack.Subviews[0]);

                    // After the pop, Peek is the next visible crumb, which the menu leaves out.
                    var menu = CreateBreadcrumbMenu(element, path, navigationCommand);

                    // With no other children the caret is still drawn but does not respond to
                    // clicks.
                    if (menu != null)
                    {
                        caretStack.Click += (_, _) =>
                        {
                            menu.PopUpMenu(caretStack);
                        };

                        _breadCrumbMenus.Add(menu);
                    }
                }
            }
        }

        /// <summary>
        /// Callers cast Subviews[0] to the caret image, so the image must stay the first and only
        /// view added here.
        /// </summary>
        private static StackView CreateCaretControl()
        {
            var stackView = new StackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true,
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Alignment = NSLayoutAttribute.CenterY,
                Spacing = 0,
                DefaultBackgroundColor = NSColor.Clear
            };

            var caret = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = Images.Assets[ImageType.RightCaret],
                ImageAlignment = NSImageAlignment.Center,
                ImageScaling = NSImageScale.ProportionallyDown,
            };

            stackView.AddView(caret, NSStackViewGravity.Center);

            return stackView;
        }

        /// <summary>
        /// Lists the children of element as menu items. The path must be non-empty because of Peek;
        /// the caller ensures this through its path.Any() check.
        /// </summary>
        private CustomPopupMenu CreateBreadcrumbMenu(AutoSaveFolderNode element, Stack<AutoSaveFolderNode> path, ICommand navigationCommand)
        {
            var view = new CustomPopupMenu()
            {
                CornerRadius = MenuCornerRadius,
                VerticalSpacing = 0
            };

            foreach (var node in element.Children)
            {
                // Skips children that are not folder nodes and the child already shown as the next
                // crumb.
                if (node is not AutoSaveFolderNode || node.Equals(path.Peek())) { continue; }

                var item = new CustomPopupMenuItem(ClosedFolder, node.FriendlyName, (_, _) =>
                {
                    navigationCommand?.Execute(node);
                })
                {
                    Height = MenuItemHeight,
                    Spacing = MenuItemSpacing,
                    CornerRadius = 0,
                    FontSize = MenuItemFontSize
                };

                _breadCrumbMenuItems.Add(item);

                view.AddItem(item);
            }

            // Returns null for an empty menu so the caller attaches no click handler.
            return view.Count == 0 ? null : view;
        }

        /// <summary>
        /// Releases the tracked views and menus only when disposing. The fields are nulled in both
        /// cases, so later calls to RefreshHeaderIcons find null lists and do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _overflowButton?.Dispose();
                _rightCaret?.Dispose();

                _breadCrumbMenus?.ForEach(menu => {
                    menu?.Dispose();
                });
                _breadCrumbMenus?.Clear();
                _overflowMenuItems?.ForEach(menuItem => menuItem?.Dispose());
                _overflowMenuItems?.Clear();
                _stackViews?.ForEach(stack => stack?.Dispose());
                _stackViews?.Clear();
                _folderImages?.ForEach(image => image?.Dispose());
                _folderImages?.Clear();
                _caretViews?.ForEach(caret => caret?.Dispose());
                _caretViews?.Clear();
            }
            
            _rightCaret = null;
            _overflowButton = null;

            _breadCrumbMenus = null;
            _overflowMenuItems = null;
            _stackViews = null;
            _folderImages = null;
            _caretViews = null;

            base.Dispose(disposing);
        }
    }
}
