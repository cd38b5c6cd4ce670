/*
 * A checkbox-style button that draws its own face: DrawRect fills a square or oval path covering
 * the bounds with FillColor, strokes it with StrokeColor when StrokeWidth is positive, and then
 * calls the abstract DrawSelectionState so a subclass can draw the mark on top. Setting Selected
 * marks the view for redraw, so the next DrawRect sees the new value. A tracking area that
 * UpdateTrackingAreas rebuilds over the current bounds delivers mouse enter and exit events, which
 * show or hide a pointing-hand cursor and also redraw. The intrinsic size is a
 * Dimension-by-Dimension square, cached on its first non-empty read.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;

namespace Amazon.CloudDrive.UI.Controls.Buttons
{
    public abstract class BaseCheckboxButton : NSButton
    {
        /// <summary>
        /// Only one tracking area is registered at a time, because UpdateTrackingAreas removes the
        /// old one before it adds a new one.
        /// </summary>
        private NSTrackingArea _trackingArea;
        private bool _selected;

        /// <summary>
        /// CGSize.Empty means the size has not been computed yet, so later changes to Dimension
        /// have no effect once this holds a value.
        /// </summary>
        private CGSize _cachedSize;

        public float Dimension { get; set; } = 24;
        public CheckboxStyle Style { get; set; } = CheckboxStyle.Circle;
        public NSColor StrokeColor { get; set; } = NSColor.Clear;
        public NSColor FillColor { get; set; } = NSColor.Clear;

        /// <summary>
        /// The layer masks to bounds, so drawing and sublayers are clipped to the control's
        /// rectangle; Auto Layout is used instead of autoresizing masks.
        /// </summary>
        protected BaseCheckboxButton()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            ClipsToBounds = true;

            WantsLayer = true;
            Layer.MasksToBounds = true;
        }

        /// <summary>
        /// Only subclasses can read the state, from DrawSelectionState; the setter schedules a
        /// redraw so the mark follows the value.
        /// </summary>
        public bool Selected
        {
            protected get => _selected;
            set
            {
                _selected = value;
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// DrawRect uses this only as a switch: any positive value turns on the outline, but the
        /// value is never applied to the path's line width.
        /// </summary>
        public float StrokeWidth { get; set; }

        /// <summary>
        /// MouseEntered adds the hand-cursor rect over the bounds; any other event type removes it.
        /// Either way the control is redrawn.
        /// </summary>
        private void OnMouseEvent(NSEventType type)
        {
            if (type == NSEventType.MouseEntered)
            {
                AddCursorRect(Bounds, NSCursor.PointingHandCursor);
            }
            else
            {
                RemoveCursorRect(Bounds, NSCursor.PointingHandCursor);
            }
            NeedsDisplay = true;
        }

        public override CGSize IntrinsicContentSize
        {
            get
            {
                // When Dimension is 0 the computed size equals CGSize.Empty, so it is recomputed
                // on every read rather than cached.
                if (_cachedSize != CGSize.Empty)
                {
                    return _cachedSize;
                }

                return _cachedSize = new CGSize(Dimension, Dimension);
            }
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            var graphicsContext = NSGraphicsContext.CurrentContext.CGContext;
            // SaveState and RestoreState bracket the drawing, so the fill and stroke colours set
            // below do not carry over into later drawing in the same context.
            graphicsContext.SaveState();

            NSBezierPath bezier = null;

            // Square fills the whole bounds and Circle the inscribed oval; on a non-square Bounds
            // the circle is drawn as an ellipse.
            switch (Style)
            {
                case CheckboxStyle.Square:
                    bezier = NSBezierPath.FromRect(Bounds);
                    break;
                case CheckboxStyle.Circle:
                    bezier = NSBezierPath.FromOvalInRect(Bounds);
                    break;
            }

            FillColor.SetFill();

            bezier.Fill();

            if (StrokeWidth > 0)
            {
                StrokeColor.SetStroke();
                bezier.Stroke();
            }

            // The selection mark is drawn last, over the fill and the outline.
            DrawSelectionState(Bounds);

            graphicsContext.RestoreState();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _trackingArea?.Dispose();
            }
            _trackingArea = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// AppKit calls this when the view's geometry changes, so the area always matches the
        /// current Bounds; ActiveAlways delivers enter and exit events even when the window is not
        /// key.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }

            _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited, this, null);
            AddTrackingArea(_trackingArea);
        }

        /// <summary>
        /// Rejects a null event before it updates the cursor and redraws, then passes the event on
        /// to NSButton.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent), "[NullGuard] theEvent is null.");
            }

            OnMouseEvent(NSEventType.MouseEntered);

            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent), "[NullGuard] theEvent is null.");
            }

            OnMouseEvent(NSEventType.MouseExited);

            base.MouseExited(theEvent);
        }

        protected abstract void DrawSelectionState(CGRect rect);
    }
}
