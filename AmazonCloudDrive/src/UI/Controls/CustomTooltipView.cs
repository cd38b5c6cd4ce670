/*
 * Shows a floating tooltip window next to the mouse pointer after it rests over this view, built
 * from a TooltipBox background and a caller-supplied BaseTooltipView. An always-active tracking
 * area delivers enter and exit events. Entering arms _timerShow, whose callback hops to the main
 * queue and runs ShowTooltip. ShowTooltip positions and shows the window and arms _timerHide to
 * close it after TooltipHideTimeInMs. Leaving the view cancels a pending show and hides the
 * tooltip unless AllowMouseOverTooltip is set and the pointer is over the tooltip. Leaving the
 * tooltip view hides it unless the pointer is back in this view.
 */
using System;
using System.Threading;
using AppKit;
using CoreFoundation;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Utilities;
using Foundation;

namespace Amazon.CloudDrive.UI.Controls
{
    public partial class CustomTooltipView : NSView
    {
        private NSWindowController _tooltipWindowController;
        private NSWindow _tooltipWindow;
        private NSTrackingArea _trackingArea;
        private BaseTooltipView _tooltipView;
        private TooltipBox _tooltipBox;
        private NSView _container;

        /// <summary>
        /// 0 draws no pointer and skips the whole pointer-placement branch in ShowTooltip.
        /// </summary>
        public nfloat TooltipPointerHeight { get; set; } = 0;
        /// <summary>
        /// Copied into the TooltipBox during construction, so setting this later does not change
        /// the box.
        /// </summary>
        public nfloat TooltipCornerRadius { get; set; } = 10;
        public nfloat TooltipBorderWidth { get; set; } = 1;
        public nfloat TooltipVerticalOffset { get; set; } = 5f;
        public nfloat TooltipHorizontalOffset { get; set; } = 5f;
        /// <summary>
        /// The show delay and the auto-hide delay, both in milliseconds.
        /// </summary>
        public uint TooltipShowTimeInMs { get; set; } = 500;
        public uint TooltipHideTimeInMs { get; set; } = 10000;

        public CustomTooltipView()
        {
            // Both timers start disarmed (infinite due time) and are armed through Change. Their
            // callbacks run on a pool thread, so they dispatch to the main queue before touching
            // AppKit.
            _timerShow = new Timer(_ => DispatchQueue.MainQueue.DispatchAsync(ShowTooltip), null, Timeout.Infinite, Timeout.Infinite);
            _timerHide = new Timer(_ => DispatchQueue.MainQueue.DispatchAsync(HideTooltip), null, Timeout.Infinite, Timeout.Infinite);
            Initialize();
        }

        /// <summary>
        /// Read only when TooltipPointerHeight is above 0.
        /// </summary>
        public bool TooltipAlignPointerWithTheBottomOfTheView { get; set; }
        public bool AllowMouseOverTooltip { get; set; }

        /// <summary>
        /// The setter moves the enter and exit handlers from the old view to the new one. An Equal
        /// value returns early, so handlers are never attached twice; null simply detaches.
        /// </summary>
        public BaseTooltipView TooltipView
        {
            get => _tooltipView;
            set
            {
                if (_tooltipView != null && _tooltipView.Equals(value))
                {
                    return;
                }
                if (_tooltipView != null)
                {
                    _tooltipView.OnMouseEntered -= TooltipMouseEntered;
                    _tooltipView.OnMouseExited -= TooltipMouseExited;
                }

                _tooltipView = value;

                if (_tooltipView == null)
                {
                    return;
                }
                _tooltipView.OnMouseEntered += TooltipMouseEntered;
                _tooltipView.OnMouseExited += TooltipMouseExited;
            }
        }

        private readonly Timer _timerShow;
        private readonly Timer _timerHide;

        private void Initialize()
        {
            WantsLayer = true;

            // HidesOnDeactivate hides the tooltip when the application loses focus.
            _tooltipWindow = new NSWindow
            {
                StyleMask = NSWindowStyle.FullSizeContentView,
                BackgroundColor = NSColor.Clear,
                Level = NSWindowLevel.Normal,
                HidesOnDeactivate = true,
            };

            _tooltipWindowController = new NSWindowController
            {
                Window = _tooltipWindow,
            };

            _container = new NSView{WantsLayer = true};
            _container.SetBackgroundColor(NSColor.Clear);

            _tooltipBox = new TooltipBox
            {
                CornerRadius = TooltipCornerRadius,
                BorderWidth = TooltipBorderWidth,
                BorderColor = Theme.Colors.Secondary3.GetNSColor(),
                BackgroundColor = Theme.Colors.Background.GetNSColor(),
                PointerHeight = TooltipPointerHeight
            };

            _container.AddSubview(_tooltipBox);

            // Initial layout only; ShowTooltip rebuilds these constraints on each show.
            _container.AddConstraints(new[]
            {
                _tooltipBox.SameLeftAs(_container),
                _tooltipBox.SameTopAs(_container),
                _tooltipBox.SameBottomAs(_container),
                _tooltipBox.SameRightAs(_container),
            });

            _tooltipWindow.ContentView = _container;
        }

        private void ShowTooltip()
        {
            // Disarms the show timer first so it cannot fire again. The method then returns
            // without showing if there is no content, no host window, or the tooltip is already
            // visible.
            _timerShow.Change(Timeout.Infinite, Timeout.Infinite);
            if (_tooltipView == null ||
                Window == null ||
                _tooltipWindowController == null ||
                _tooltipWindowController.Window == null ||
                _tooltipWindowController.Window.IsVisible)
            {
                return;
            }

            var locationInWindow = Window.MouseLocationOutsideOfEventStream;
            var location = ConvertPointFromView(locationInWindow, null);

            // Hides instead if the pointer left the view during the delay.
            if (!IsMouseInRect(location, Bounds))
            {
                HideTooltip();
                return;
            }

            _timerHide.Change(TooltipHideTimeInMs, Timeout.Infinite);

            // Converts a zero-size rect at the mouse position to screen coordinates to get the
            // pointer's screen position.
            var screenPoint = Window.ConvertRectToScreen(new CGRect(locationInWindow.X, locationInWindow.Y, 0, 0)).Location;
            var size = _tooltipView.FittingSize;

            // By default the window's bottom-left corner sits offset from the pointer by the two
            // offsets.
            var x = screenPoint.X + TooltipHorizontalOffset;
            var y = screenPoint.Y + TooltipVerticalOffset;

            if (TooltipPointerHeight > 0)
            {
                _tooltipBox.PointerHeight = TooltipPointerHeight;
                // Widened by the pointer height because the content is shifted right by that
                // amount.
                size.Width += TooltipPointerHeight;

                if (TooltipAlignPointerWithTheBottomOfTheView)
                {
                    // When the tooltip is taller than the view, it is centred on the view
                    // vertically. Example: pointer at local Y 10 and screen Y 510, view height 20
                    // and tooltip height 60 give 510-(10+60)+(20+60)/2 = 480, with the pointer
                    // drawn at (60-20)/2 = 20.
                    if (size.Height > Bounds.Height)
                    {
                        var relativePointInOwner = screenPoint.Y - (location.Y + size.Height);
                        var point = relativePointInOwner + (Bounds.Height + size.Height) * 0.5f;

                        y = point;
                        _tooltipBox.PointerVerticalPosition = (size.Height - Bounds.Height) / 2;
                    }
                    else
                    {
                        // Otherwise the window is lowered so the pointer sits at the mouse.
                        // Example: radius 10, pointer 8 and offset 5 give 23, so y is the screen Y
                        // minus 23.
                        var pointerVerticalPosition = (_tooltipBox.CornerRadius + TooltipPointerHeight + TooltipVerticalOffset);
                        y = screenPoint.Y - pointerVerticalPosition;
                        _tooltipBox.PointerVerticalPosition = pointerVerticalPosition;
                    }
                }
                else
                {
                    var pointerVerticalPosition = (_tooltipBox.CornerRadius + TooltipPointerHeight + TooltipVerticalOffset);
                    y = screenPoint.Y - pointerVerticalPosition;
                    _tooltipBox.PointerVerticalPosition = pointerVerticalPosition;
                }
            }

            var point1 = new CGPoint(x, y);

            // Rebuilds the container on each show. The box fills it, and the content goes on top,
            // inset on the left by the pointer height.
            _container.RemoveAllSubviews();
            var constraints = _container.Constraints;
            foreach (var constraint in constraints)
            {
                _container.RemoveConstraint(constraint);
            }

            _container.AddSubview(_tooltipBox);
            _container.AddSubview(_tooltipView);

            _container.AddConstraints(_tooltipBox.FillingView(_container));

            _container.AddConstraints(new[]
            {
                _tooltipView.SameLeftAs(_container).Plus(TooltipPointerHeight),
                _tooltipView.SameTopAs(_container),
                _tooltipView.SameBottomAs(_container),
                _tooltipView.SameRightAs(_container),
            });

            // The frame is in screen coordinates; OrderFrontRegardless shows the window even when
            // the application is not active.
            _tooltipWindowController.Window.SetFrame(new CGRect(point1, size), true);
            _tooltipWindowController.Window.OrderFrontRegardless();
            _tooltipWindowController.Window.MakeKeyWindow();
        }

        /// <summary>
        /// False when the view has no window; otherwise uses the same bounds test as ShowTooltip.
        /// </summary>
        private bool IsMouseInView()
        {
            if (Window == null)
            {
                return false;
            }

            var locationInWindow = Window.MouseLocationOutsideOfEventStream;
            var location = ConvertPointFromView(locationInWindow, null);

            return IsMouseInRect(location, Bounds);
        }

        /// <summary>
        /// Always false when AllowMouseOverTooltip is off, so MouseExited then always hides. The
        /// window-local point is moved to screen space by adding the window's origin. The tooltip
        /// frame is grown by one point per side, so a pointer on its edge counts as inside.
        /// </summary>
        private bool IsMouseInTooltip()
        {
            if (!AllowMouseOverTooltip || Window == null || _tooltipWindow == null)
                return false;

            var locationInWindow = Window.MouseLocationOutsideOfEventStream;
            var locationInScreen = new CGPoint(locationInWindow.X + Window.Frame.X, locationInWindow.Y + Window.Frame.Y);

            var rectInflated = CGRect.Inflate(_tooltipWindow.Frame, 1, 1);
            return IsMouseInRect(locationInScreen, rectInflated);
        }

        /// <summary>
        /// Disarms auto-hide so a stale timer cannot close a later showing.
        /// </summary>
        public void HideTooltip()
        {
            if (_tooltipWindow == null)
            {
                return;
            }

            _timerHide.Change(Timeout.Infinite, Timeout.Infinite);
            _tooltipWindow.Close();
        }

        private void TooltipMouseEntered(object sender, NSEvent theEvent)
        {
        }

        /// <summary>
        /// Moving from the tooltip back onto this view keeps the tooltip shown.
        /// </summary>
        private void TooltipMouseExited(object sender, NSEvent theEvent)
        {
            if (IsMouseInView())
            {
                return;
            }

            HideTooltip();
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent is null) throw new ArgumentNullException(nameof(theEvent));  // Checks for a null value

            base.MouseEntered(theEvent);

            if (_tooltipView == null)
            {
                return;
            }

            // Re-entering restarts the full show delay.
            _timerShow.Change(TooltipShowTimeInMs, Timeout.Infinite);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent is null) throw new ArgumentNullException(nameof(theEvent));  // Checks for a null value

            base.MouseExited(theEvent);

            // Cancels a show that has not fired yet.
            _timerShow.Change(Timeout.Infinite, Timeout.Infinite);
            if (IsMouseInTooltip())
            {
                return;
            }

            HideTooltip();
        }

        /// <summary>
        /// Replaces the tracking area to match the current Bounds whenever AppKit refreshes
        /// tracking areas. ActiveAlways delivers events even when the application is inactive.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }

            _trackingArea = new NSTrackingArea(
                Bounds,
                NSTrackingAreaOptions.MouseEnteredAndExited |
                NSTrackingAreaOptions.ActiveAlways,
                this,
                null);

            AddTrackingArea(_trackingArea);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _tooltipWindowController?.Dispose();
                _tooltipWindow?.Dispose();
                _trackingArea?.Dispose();
                _tooltipView?.Dispose();
                _tooltipBox?.Dispose();
                _container?.Dispose();
                _timerShow?.Dispose();
                _timerHide?.Dispose();

                if (_tooltipView != null)
                {
                    _tooltipView.OnMouseEntered -= TooltipMouseEntered;
                    _tooltipView.OnMouseExited -= TooltipMouseExited;
                }
            }
            _tooltipWindowController = null;
            _tooltipWindow = null;
            _trackingArea = null;
            _tooltipView = null;
            _tooltipBox = null;
            _container = null;
            base.Dispose(disposing);
        }
    }
}
