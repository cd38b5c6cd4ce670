/*
 * Serves as the base for fixed-size buttons that paint their own background, border and content
 * and react to hover and clicks. A subclass passes its size to the constructor, sets the protected
 * style properties and implements DrawSubviewInRect. DrawRect paints the shared shape and then
 * hands the same rect to the subclass. Mouse up, enter, exit and activation all go through
 * HandleMouseEvent, which only asks for a redraw unless a subclass overrides it. A tracking area
 * rebuilt whenever AppKit requests it provides the enter and exit events.
 */
using System;
using Amazon.CloudDrive.Helpers;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Amazon.CloudDrive.UI.Controls.Buttons
{
    public abstract class PhotosButton : NSButton
    {
        protected NSColor StrokeColor { get; set; } = NSColor.Clear;
        protected float StrokeWidth { get; set; }
        protected NSColor FillColor { get; set; } = NSColor.Clear;
        protected float CornerRadius { get; set; }
        protected float ContentPadding { get; set; }
        protected NSColor TextColor { get; set; } = UIExtensions.PrimaryTextColor;
        protected NSCursor Cursor { get; set; } = NSCursor.PointingHandCursor;

        private readonly CGSize _size;

        protected abstract void DrawSubviewInRect(CGRect rect);

        private NSTrackingArea _trackingArea;

        protected PhotosButton(CGSize size)
        {
            // Turning off autoresizing-mask constraints means the button is placed by Auto Layout
            // constraints, with IntrinsicContentSize giving its width and height.
            TranslatesAutoresizingMaskIntoConstraints = false;
            _size = size;
            Activated += OnActivated;
        }

        /// <summary>
        /// Activation is reported as a left mouse-up, so a click and keyboard activation reach
        /// HandleMouseEvent the same way.
        /// </summary>
        protected virtual void OnActivated(object sender, EventArgs args)
            => HandleMouseEvent(NSEventType.LeftMouseUp);

        protected virtual void HandleMouseEvent(NSEventType type)
            => NeedsDisplay = true;

        public override CGSize IntrinsicContentSize => _size;

        public override void DrawRect(CGRect dirtyRect)
        {
            var context = NSGraphicsContext.CurrentContext;
            context.SaveGraphicsState();

            // The rect is built from the fixed size, not Bounds. It is offset by half a point and
            // shrunk by one so a 1-point stroke lands on whole pixels. A size of 100 x 32 gives
            // (0.5, 0.5, 99, 31).
            var rect = new CGRect(0.5, 0.5, IntrinsicContentSize.Width - 1, IntrinsicContentSize.Height - 1);
            var path = CornerRadius > 0
                ? NSBezierPath.FromRoundedRect(rect, CornerRadius, CornerRadius)
                : NSBezierPath.FromRect(rect);

            // The fill is always painted, though it is clear by default. The border is drawn only
            // when StrokeWidth is above zero.
            FillColor.SetFill();
            path.Fill();

            if (StrokeWidth > 0)
            {
                path.LineWidth = StrokeWidth;
                StrokeColor.SetStroke();
                path.Stroke();
            }

            DrawSubviewInRect(rect);
            context.RestoreGraphicsState();
        }

        public override void ResetCursorRects()
        {
            // The cursor rect covers the whole bounds, so the pointer changes over any part of the
            // button.
            AddCursorRect(Bounds, Cursor);
            base.ResetCursorRects();
        }

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            // The old area is removed before a new one is added, so areas don't stack up. The new
            // one always matches the current Bounds. ActiveAlways delivers enter and exit even
            // when the window is not key.
            if (_trackingArea != null)
                RemoveTrackingArea(_trackingArea);

            _trackingArea = new NSTrackingArea(
                Bounds,
                NSTrackingAreaOptions.ActiveAlways |
                NSTrackingAreaOptions.MouseEnteredAndExited,
                this,
                null);

            AddTrackingArea(_trackingArea);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }
            HandleMouseEvent(theEvent.Type);
            base.MouseUp(theEvent);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }
            HandleMouseEvent(theEvent.Type);
            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }
            HandleMouseEvent(theEvent.Type);
            base.MouseExited(theEvent);
        }

        /// <summary>
        /// The tracking area is disposed and the Activated handler detached only on explicit
        /// disposal. The field is cleared on both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _trackingArea?.Dispose();
                Activated -= OnActivated;
            }
            _trackingArea = null;
            base.Dispose(disposing);
        }
    }
}
