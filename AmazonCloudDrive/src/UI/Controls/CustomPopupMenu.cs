/*
 * Shows a borderless pop-up window that holds a vertical stack of item views, placed just below a
 * point on an anchor view. Items go into a stack view, which is the document of a scroll view,
 * which in turn fills the window's content view. PopUpMenu sizes the window from the items'
 * intrinsic sizes, caps the height at MaxHeight and scrolls when capped. Three event monitors are
 * installed at construction and stay active until Dispose removes them. They close the window on a
 * click outside it, on any click in another application, or on any key or modifier change. Select
 * keeps at most one CustomPopupMenuItem marked as selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Utilities;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Controls
{
    public class CustomPopupMenu
    {
        /// <summary>
        /// Static, so all menus share it; used only to fill and outline separators.
        /// </summary>
        private static readonly NSColor ColorSecondary5 = Theme.Colors.Secondary5.GetNSColor();
        private NSWindowController _windowController;
        private NSWindow _window;
        private NSView _mainContainer;
        private NSStackView _container;
        private NSScrollView _scrollView;
        /// <summary>
        /// Tokens returned by NSEvent's add-monitor calls; Dispose hands them back to
        /// NSEvent.RemoveMonitor.
        /// </summary>
        private NSObject _monitorClickOutside;
        private NSObject _monitorClickOutsideWindow;
        private NSObject _monitorKeyboard;

        /// <summary>
        /// Copied onto each CustomPopupMenuItem in AddItem and fixed for the menu's lifetime.
        /// </summary>
        private readonly bool _showSelectedMark;
        /// <summary>
        /// Every added view in order, including separators and plain views; it feeds Count,
        /// GetFittingSize and the membership check in Select.
        /// </summary>
        private List<NSView> _items;
        private CustomPopupMenuItem _selectedItem;

        /// <summary>
        /// PopUpMenu re-reads these layout properties on each call, so later changes apply at the
        /// next popup. Width constraints made by AddItem keep the Margins value in effect when the
        /// item was added.
        /// </summary>
        public nfloat VerticalSpacing { get; set; } = 4;
        public nfloat Margins { get; set; } = 4;
        public nfloat CornerRadius { get; set; } = 8.0f;
        public nfloat BorderWidth { get; set; } = 1.0f;
        public nfloat MaxHeight { get; set; } = 400f;
        public NSColor BackgroundColor { get; set; } = Theme.Colors.Background.GetNSColor();
        public NSColor BorderColor { get; set; } = Theme.Colors.Secondary3.GetNSColor();

        public CustomPopupMenu(bool showSelectedMark = false)
        {
            _showSelectedMark = showSelectedMark;
            // Creates the window, views, monitors and _items, so AddItem can be called straight
            // after construction.
            Initialize();
        }

        public int Count => _items?.Count ?? 0;

        /// <summary>
        /// position is in the view's own coordinates and defaults to its origin. The window's top
        /// edge is placed at that point, centred horizontally on it.
        /// </summary>
        public void PopUpMenu([NotNull] NSView view, CGPoint? position = null)
        {
            if (view is null) throw new ArgumentNullException(nameof(view));

            // Calling this while the popup is visible acts as a toggle: it closes the popup and
            // does not reopen it.
            if (_window != null && _window.IsVisible)
            {
                _window.Close();
                return;
            }

            _container.EdgeInsets = new NSEdgeInsets(Margins, Margins, Margins, Margins);
            _container.Spacing = VerticalSpacing;
            _container.SetBackgroundColor(BackgroundColor);
            var rect = GetFittingSize();
            var calculateMaxHeight = false;

            // When content is taller than MaxHeight, the corners and border go on _mainContainer,
            // which keeps the capped size; otherwise they go on the stack itself. Example: ten
            // 40-point items with spacing 4 and margins 4 give 10*44+8 = 448, which is capped to
            // 400.
            if (rect.Height > MaxHeight)
            {
                rect.Height = MaxHeight;
                calculateMaxHeight = true;

                _scrollView.DrawsBackground = true;
                _scrollView.BackgroundColor = BackgroundColor;
                _mainContainer.Layer.CornerRadius = CornerRadius;
                _mainContainer.Layer.BorderWidth = BorderWidth;
                _mainContainer.Layer.BorderColor = BorderColor.CGColor;
            }
            else
            {
                _container.Layer.CornerRadius = CornerRadius;
                _container.Layer.BorderWidth = BorderWidth;
                _container.Layer.BorderColor = BorderColor.CGColor;
            }

            // Adds a fixed 20 points on top of the widest item plus margins.
            rect.Width += 20;

            var location = view.ConvertPointToView(position ?? new CGPoint(0, 0), null);

            var screenPoint = view.Window.ConvertPointToScreen(location);
            // Screen Y grows upward, so subtracting the height puts the window's top at the anchor
            // point. Example: anchor (500, 300) and size 200x120 give the origin (400, 180).
            screenPoint.Y -= rect.Height;
            screenPoint.X -= rect.Width / 2;
            _windowController.Window.SetFrame(new CGRect(screenPoint, rect), true);
            _windowController.Window.OrderFrontRegardless();
            _windowController.Window.MakeKeyWindow();

            // Scrolls the clip view to the document height minus the visible height, clamped at 0.
            // ReflectScrolledClipView then moves the scroller to match.
            if (calculateMaxHeight)
            {
                var diff = _scrollView.DocumentView.Frame.Height - _scrollView.Frame.Height;
                _scrollView.ContentView.ScrollToPoint(new CGPoint(0, diff > 0 ? diff : 0));
                _scrollView.ReflectScrolledClipView(_scrollView.ContentView);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when no items exist. If the first item is a separator
        /// or plain view, Select ignores it.
        /// </summary>
        public void SelectFirst()
        {
            Select(_items.First());
        }

        /// <summary>
        /// Only a CustomPopupMenuItem already in _items can be selected. Null, other views and
        /// items from another menu leave the current selection as it is.
        /// </summary>
        public void Select([CanBeNull] NSView item)
        {
            if (!(item is CustomPopupMenuItem customItem))
            {
                return;
            }

            if (!_items.Contains(item)) return;

            // Clears the old mark first, so no more than one item shows as selected.
            if (_selectedItem != null)
            {
                _selectedItem.Selected = false;
            }

            _selectedItem = customItem;
            _selectedItem.Selected = true;
        }

        public void AddItem(CustomPopupMenuItem item)
        {
            if (item is null) throw new ArgumentNullException(nameof(item));

            // Activating the item closes the popup through ClosePopup.
            item.Activated += ClosePopup;
            item.ShowSelectedMark = _showSelectedMark;

            _items.Add(item);
            _container.AddView(item, NSStackViewGravity.Top);
            // Pins the item's width to the container width minus both insets, so every custom item
            // spans the menu.
            _container.AddConstraint(item.SameWidthAs(_container).Plus(-2 * Margins));
        }

        /// <summary>
        /// Plain views get no width constraint and no close handler, so interacting with them does
        /// not close the popup.
        /// </summary>
        public void AddItem(NSView item)
        {
            if (item is null) throw new ArgumentNullException(nameof(item));

            _items.Add(item);
            _container.AddArrangedSubview(item);
        }

        public void AddSeparatorItem()
        {
            // A one-point-high filled box used as a horizontal rule.
            var separator = new NSBox
            {
                BoxType = NSBoxType.Custom,
                TitlePosition = NSTitlePosition.NoTitle,
                BorderType = NSBorderType.LineBorder,
                FillColor = ColorSecondary5,
                BorderColor = ColorSecondary5,
                TranslatesAutoresizingMaskIntoConstraints = false,
            };

            separator.HeightAnchor.ConstraintEqualTo(1f).Active = true;
            _items.Add(separator);
            _container.AddView(separator, NSStackViewGravity.Top);
        }

        /// <summary>
        /// Finds the widest visible item, sums the visible heights each plus VerticalSpacing, then
        /// adds margins on both sides. Example: heights 20 and 30, widths 100 and 150, spacing 4,
        /// margins 4 give 158 by 20+4+30+4+8 = 66. Hidden items are skipped.
        /// </summary>
        private CGSize GetFittingSize()
        {
            var size = new CGSize(0, 0);
            foreach (var item in _items)
            {
                if (item.Hidden)
                {
                    continue;
                }

                size.Width = (nfloat)Math.Max(size.Width, item.IntrinsicContentSize.Width);
                size.Height += item.IntrinsicContentSize.Height + VerticalSpacing;
            }

            size.Width += 2 * Margins;
            size.Height += 2 * Margins;

            return size;
        }

        /// <summary>
        /// Matches the item Activated event. The close is dispatched onto the main thread.
        /// </summary>
        public void ClosePopup(object sender, NSEvent e)
        {
            if (sender is null) throw new ArgumentNullException(nameof(sender));  // Checks for a null value
            if (e is null) throw new ArgumentNullException(nameof(e));  // Checks for a null value

            _window?.InvokeOnMainThread(() => _window.Close());
        }

        private void Initialize()
        {
            // The PopUpMenu window level keeps it above normal windows; the clear background
            // leaves only the layered views visible.
            _window = new NSWindow()
            {
                StyleMask = NSWindowStyle.FullSizeContentView,
                BackgroundColor = NSColor.Clear,
                Level = NSWindowLevel.PopUpMenu
            };

            _windowController = new NSWindowController()
            {
                Window = _window,
            };

            _container = new NSStackView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Spacing = VerticalSpacing,
                EdgeInsets = new NSEdgeInsets(Margins, Margins, Margins, Margins),
                Alignment = NSLayoutAttribute.Left,
            };

            // Vertical scrolling only, with no elastic bounce.
            _scrollView = new NSScrollView
            {
                DocumentView = _container,
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true,
                ScrollerStyle = NSScrollerStyle.Overlay,
                AutohidesScrollers = true,
                HasHorizontalScroller = false,
                HasVerticalScroller = true,
                BorderType = NSBorderType.NoBorder,
                DrawsBackground = false,
                HorizontalScrollElasticity = NSScrollElasticity.None,
                VerticalScrollElasticity = NSScrollElasticity.None
            };

            _mainContainer = new NSView()
            {
                TranslatesAutoresizingMaskIntoConstraints = true,
                WantsLayer = true
            };
            _mainContainer.Layer.BorderWidth = 0;
            _mainContainer.AddSubview(_scrollView);
            _mainContainer.AddConstraints(_scrollView.FillingView(_mainContainer));
            // Tying the stack's width to the scroll view's width prevents horizontal scrolling.
            _container.WidthAnchor.ConstraintEqualTo(_scrollView.WidthAnchor).Active = true;

            _window.ContentView = _mainContainer;
            // A local monitor sees this application's clicks. Returning null consumes a click that
            // closes the popup, so it does not also reach the control beneath. Locations are
            // converted from the event's window to screen coordinates; an event with no window
            // keeps its raw location.
            _monitorClickOutside = NSEvent.AddLocalMonitorForEventsMatchingMask(
                NSEventMask.LeftMouseDown | NSEventMask.RightMouseDown,
                (theEvent) =>
                {
                    if (_window != null && !_window.IsVisible)
                    {
                        return theEvent;
                    }

                    var locationInWindow = theEvent.LocationInWindow;
                    var locationInScreen = theEvent.Window?.ConvertPointToScreen(locationInWindow) ?? locationInWindow;

                    if (!_window.Frame.Contains(locationInScreen))
                    {
                        _window?.InvokeOnMainThread(() => _window.Close());
                        return null;
                    }

                    return theEvent;
                });

            // A global monitor receives only events sent to other applications and cannot consume
            // them. Any such click closes the popup.
            _monitorClickOutsideWindow = NSEvent.AddGlobalMonitorForEventsMatchingMask(
                NSEventMask.LeftMouseDown | NSEventMask.RightMouseDown,
                (theEvent) =>
                {
                    if (_window != null && !_window.IsVisible)
                    {
                        return;
                    }

                    _window?.InvokeOnMainThread(() => _window.Close());
                    return;
                });

            // While the popup is visible, any key press or modifier change closes it and is
            // consumed.
            _monitorKeyboard = NSEvent.AddLocalMonitorForEventsMatchingMask(
                NSEventMask.KeyDown | NSEventMask.FlagsChanged,
                (theEvent) =>
                {
                    if (_window != null && !_window.IsVisible)
                    {
                        return theEvent;
                    }

                    _window?.InvokeOnMainThread(() => _window.Close());
                    return null;
                });

            _items = new List<NSView>();
        }

        /// <summary>
        /// The views are removed and _items is emptied, so Count and GetFittingSize no longer
        /// see them.
        /// </summary>
        public void RemoveAllItems()
        {
            // Also removes the container's constraints, including the width constraints that
            // AddItem created.
            _container?.RemoveAllSubviews();
            _container?.RemoveConstraints(_container.Constraints);
            _items.Clear();
            _selectedItem = null;
        }

        /// <summary>
        /// Snapshots _items before RemoveAllItems clears the list, so the views can still be
        /// disposed. It then removes all three monitors so their handlers stop firing.
        /// </summary>
        public void Dispose()
        {
            var items = _items.ToList();
            RemoveAllItems();
            foreach (var item in items)
            {
                item?.Dispose();
            }
            _items.Clear();
            if (_monitorClickOutside != null) NSEvent.RemoveMonitor(_monitorClickOutside);
            if (_monitorClickOutsideWindow != null) NSEvent.RemoveMonitor(_monitorClickOutsideWindow);
            if (_monitorKeyboard != null) NSEvent.RemoveMonitor(_monitorKeyboard);
            _monitorClickOutside = null;
            _monitorClickOutsideWindow = null;
            _monitorKeyboard = null;
        }
    }
}
