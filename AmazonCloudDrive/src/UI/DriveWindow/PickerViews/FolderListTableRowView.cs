/*
 * Draws a folder-list table row with a custom selection fill, a hover fill while the pointer is
 * over an unselected row, and a divider line along the max-Y edge. A tracking area added in
 * UpdateTrackingAreas delivers enter and exit events. These flip _mouseInside and request a
 * redraw, which DrawBackground reads.
 */
using System;
using CoreGraphics;
using System.Linq;
using AppKit;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews
{
    public class FolderListTableRowView : NSTableRowView
    {
        private bool _mouseInside;
        private NSTrackingArea _trackingArea;

        public NSColor HighlightColor { get; set; } = UIExtensions.GetNSColor(Theme.Colors.Secondary4, 255);
        public NSColor HoverColor { get; set; } = UIExtensions.GetNSColor(Theme.Colors.Secondary5, 255);

        public FolderListTableRowView() { }
        public FolderListTableRowView(IntPtr handle) : base(handle) { }

        /// <summary>
        /// Clears hover state without requesting a redraw.
        /// </summary>
        public void Reset() => _mouseInside = false;

        public override void DrawSelection(CGRect dirtyRect)
        {
            Emphasized = true;

            var highlightRect = Bounds;
            // Grows the rect by 2 points on each side so the fill reaches past the row's edges.
            highlightRect.Inflate(2, 2);

            var highlightPath = NSBezierPath.FromRect(highlightRect);
            var col = HighlightColor;
            col.SetFill();
            highlightPath.Fill();
        }

        public override void DrawBackground(CGRect dirtyRect)
        {
            // Hover fill applies only to unselected rows, so the selection colour is not
            // overpainted.
            if (_mouseInside && !Selected)
            {
                var hoverRect = Bounds;

                var hoverPath = NSBezierPath.FromRect(hoverRect);
                HoverColor.Set();
                hoverPath.Fill();
            }
            else
            {
                BackgroundColor.SetFill();
                base.DrawBackground(dirtyRect);
            }
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);

            // The half-point offsets centre a one-point stroke on a pixel row. They also carry the
            // line just past both side edges.
            var lineY = Bounds.GetMaxY() - 0.5;
            var x = Bounds.GetMinX() - 0.5;
            var x1 = Bounds.GetMaxX() + 0.5;

            UIExtensions.DividerColor.SetStroke();
            NSBezierPath.StrokeLine(new CGPoint(x, lineY), new CGPoint(x1, lineY));
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent == null) throw new ArgumentNullException(nameof(theEvent), "[NullGuard] theEvent is null.");

            SetMouseInside(true);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null) throw new ArgumentNullException(nameof(theEvent), "[NullGuard] theEvent is null.");

            SetMouseInside(false);
        }

        public override  void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            EnsureTrackingArea();

            // Adds the area once; later calls find it already registered.
            if (!TrackingAreas().Contains(_trackingArea))
            {
                AddTrackingArea(_trackingArea);
            }

            if (Window != null)
            {
                // Recomputes hover from the pointer's current position, so the state stays right
                // when the row moves under a still pointer.
                SetMouseInside(IsMouseInRect(ConvertPointFromView(Window.MouseLocationOutsideOfEventStream, null), Bounds));
            }
        }

        private void SetMouseInside(bool isInside)
        {
            // Only a real change triggers a redraw.
            if (_mouseInside != isInside)
            {
                _mouseInside = isInside;
                SetNeedsDisplayInRect(Bounds);
            }
        }

        private void EnsureTrackingArea()
        {
            if (_trackingArea == null)
            {
                // InVisibleRect makes the area follow the visible rect, so the empty rect passed
                // here is ignored. ActiveAlways keeps tracking while the window is inactive.
                _trackingArea = new NSTrackingArea(CGRect.Empty, NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited, this, null);
            }
        }
    }
}
