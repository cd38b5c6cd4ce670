/*
 * Text field that passes pointer enter and exit events to an optional TrackingAreaDelegate and can
 * show a chosen cursor over its whole bounds. A tracking area over the bounds is created only when
 * AppKit calls UpdateTrackingAreas, so no enter or exit events arrive before that. HoverCursor
 * takes effect through ResetCursorRects, which runs when it is assigned and again in AwakeFromNib.
 */
using System;
using AppKit;
using Amazon.CloudDrive.Controls;
using Foundation;

namespace Amazon.CloudDrive.UI.Controls
{
    [Register(nameof(HoverableTextField))]
    public class HoverableTextField : NSTextField
    {
        NSTrackingArea _trackingArea;

        public ViewTrackingAreaDelegate TrackingAreaDelegate { get; set; }

        NSCursor _hoverCursor;

        public NSCursor HoverCursor {
            get { return _hoverCursor; }
            // Assigning the cursor immediately re-adds the cursor rectangle; after it is set to
            // null, later resets add no rectangle.
            set { _hoverCursor = value; ResetCursorRects (); }
        }

        public HoverableTextField (IntPtr handle) : base(handle)
        {
        }

        [Export ("initWithCoder:")]
        public HoverableTextField(NSCoder coder) : base(coder)
        {
            if (coder == null)
            {
                throw new ArgumentNullException(nameof(coder));
            }
        }

        public HoverableTextField ()
        {
        }

        public override void AwakeFromNib()
        {
            ResetCursorRects();
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            // Without a delegate the event is dropped here, because the base NSTextField handler
            // is not called.
            if (TrackingAreaDelegate != null)
            {
                TrackingAreaDelegate.OnMouseEntered(theEvent);
            }
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            if (TrackingAreaDelegate != null)
            {
                TrackingAreaDelegate.OnMouseExited(theEvent);
            }
        }

        public override void ResetCursorRects()
        {
            if (HoverCursor != null)
            {
                // Covers the whole Bounds, so the cursor applies anywhere over the field.
                AddCursorRect (Bounds, HoverCursor);
            }

            base.ResetCursorRects ();
        }

        public override void UpdateTrackingAreas()
        {
            if (_trackingArea != null) {
                RemoveTrackingArea (_trackingArea);
            }
            // The area is rebuilt each time so that it follows the field's current size.
            _trackingArea = new NSTrackingArea (Bounds, NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited,
                this, null);
            AddTrackingArea (_trackingArea);
        }
    }
}
