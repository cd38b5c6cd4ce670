/*
 * Row view that adds hover feedback, an optional hover cursor, a divider along the max-Y edge and
 * a fixed selection color. A tracking area covering the bounds drives IsMouseInside through enter
 * and exit events. A change in that flag redraws the row, and DrawBackground then fills with
 * HoverColor if one is set, otherwise BackgroundColor. Reuse clears the flag so a recycled row
 * does not start highlighted.
 */
using System;
using AppKit;
using CoreGraphics;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Controls.TableControls
{
    public class TableRowView : NSTableRowView
    {
        [UsedImplicitly]
        public NSColor ClickedColor { get; set; } = Theme.Colors.Secondary4.GetNSColor();

        [UsedImplicitly]
        public bool DrawsDivider { get; set; } = true;

        NSTrackingArea _trackingArea;

        bool _isMouseInside;

        NSCursor _hoverCursor;

        [UsedImplicitly]
        public TableRowView() { }

        [UsedImplicitly]
        public NSColor HoverColor { get; set; }
        [UsedImplicitly]
        public NSCursor HoverCursor
        {
            get => _hoverCursor;
            set
            {
                _hoverCursor = value;
                // Rebuilds the cursor rects so a new cursor applies without waiting for AppKit to
                // reset them.
                ResetCursorRects();
            }
        }

        public bool IsMouseInside
        {
            get => _isMouseInside;
            private set
            {
                // Redraws only on an actual change, so repeated enter or exit events do not
                // repaint.
                if (value != _isMouseInside)
                {
                    _isMouseInside = value;
                    SetNeedsDisplayInRect(Bounds);
                }
            }
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);

            if (DrawsDivider)
            {
                // A line at max Y minus 0.5 with the default 1-point width covers exactly the last
                // point inside the bounds, so in a 44-high row it spans y 43 to 44. The ends reach
                // half a point past each side.
                var yCoordinate = (double)Bounds.GetMaxY() - 0.5;
                var startXCoordinate = (double)Bounds.GetMinX() - 0.5;
                var endXCoordinate = (double)Bounds.GetMaxX() + 0.5;

                UIExtensions.DividerColor.SetStroke();
                NSBezierPath.StrokeLine(new CGPoint(startXCoordinate, yCoordinate),
                    new CGPoint(endXCoordinate, yCoordinate));
            }
        }

        public override void ResetCursorRects()
        {
            if (HoverCursor != null)
            {
                AddCursorRect(Bounds, HoverCursor);
            }

            base.ResetCursorRects();
        }

        public override void DrawBackground(CGRect dirtyRect)
        {
            if (_isMouseInside && HoverColor != null)
            {
                HoverColor.SetFill();
            }
            else
            {
                BackgroundColor.SetFill();
            }

            NSBezierPath.FromRect(dirtyRect).Fill();
        }

        /// <summary>
        /// Swaps the old area for one that matches the current bounds, and ActiveAlways keeps enter
        /// and exit events coming when the window is not key. The flag is then recomputed from the
        /// pointer position, for example when scrolling moves a row under a still pointer.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }

            _trackingArea = new NSTrackingArea(Bounds,
                                               NSTrackingAreaOptions.MouseEnteredAndExited
                                             | NSTrackingAreaOptions.ActiveAlways,
                                               this, null);
            AddTrackingArea(_trackingArea);
            IsMouseInside = Window != null
                            && IsMouseInRect(ConvertPointFromView(Window.MouseLocationOutsideOfEventStream, null), 
                                          Bounds);
        }

        /// <summary>
        /// Selected rows always use ClickedColor, not the system selection color.
        /// </summary>
        public override void DrawSelection(CGRect dirtyRect)
        {
            ClickedColor.SetFill();
            NSBezierPath.FromRect(dirtyRect).Fill();
        }
        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            IsMouseInside = true;
            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            IsMouseInside = false;
            base.MouseExited(theEvent);
        }

        public override void PrepareForReuse()
        {
            base.PrepareForReuse();
            IsMouseInside = false;
        }
    }
}
