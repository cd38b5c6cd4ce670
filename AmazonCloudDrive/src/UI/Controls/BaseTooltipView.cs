/*
 * Provides a plain view that forwards mouse enter and exit events to subscribers through two
 * events. A tracking area covering the view's bounds is recreated on every tracking update, with
 * the previous one removed first, and is released when the view is disposed.
 */
using System;
using AppKit;

namespace Amazon.CloudDrive.UI.Controls
{
    public class BaseTooltipView : NSView
    {
        public event EventHandler<NSEvent> OnMouseEntered;

        public event EventHandler<NSEvent> OnMouseExited;

        private NSTrackingArea _trackingArea;

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent == null) throw new ArgumentNullException(nameof(theEvent), "[NullGuard] theEvent is null.");

            base.MouseEntered(theEvent);
            // Subscribers are notified after the base handling; with no subscribers nothing
            // further happens.
            OnMouseEntered?.Invoke(this, theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null) throw new ArgumentNullException(nameof(theEvent), "[NullGuard] theEvent is null.");

            base.MouseExited(theEvent);
            OnMouseExited?.Invoke(this, theEvent);
        }

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            // Removing the old area before adding a new one keeps a single area registered, so
            // each crossing raises one event rather than several.
            if (_trackingArea != null)
                RemoveTrackingArea(_trackingArea);

            // ActiveAlways delivers enter and exit events even when the window is not key or the
            // app is inactive.
            _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, this, null);

            AddTrackingArea(_trackingArea);
        }

        protected override void Dispose(bool disposing)
        {
            _trackingArea?.Dispose();
            _trackingArea = null;

            base.Dispose(disposing);
        }
    }
}
