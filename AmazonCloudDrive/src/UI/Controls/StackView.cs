/*
 * Makes an NSStackView act as a hoverable, clickable row. A tracking area reports when the pointer
 * enters or leaves. Those events switch the layer background between the default and hover colors
 * and raise MouseEnter and MouseExit. A press paints the click color, and Click is raised on
 * release only while IsMouseIn says the pointer is still inside. The tracking area is rebuilt
 * whenever AppKit asks for tracking updates and is removed on dispose. The cursor over the bounds
 * is a pointing hand.
 */
using System;
using CoreGraphics;
using Foundation;
using AppKit;
using Amazon.CloudDrive.Helpers;
using System.Runtime.InteropServices;

namespace Amazon.CloudDrive.UI.Controls
{

    public class StackView : NSStackView
    {
        public NFloat CornerRadius { get; set; } = 2;
        public NSColor ClickBackgroundColor { get; set; } = Theme.Colors.Secondary4.GetNSColor();
        public NSColor HoverBackgroundColor { get; set; } = Theme.Colors.Secondary5.GetNSColor();
        public NSColor DefaultBackgroundColor { get; set; } = UIExtensions.BackgroundColor;

        private NSTrackingArea _trackingArea;

        /// <summary>
        /// WantsLayer must be set before Layer is used below. The corner radius is copied to the
        /// layer once, using the property's default of 2, so later changes to CornerRadius do not
        /// reach the layer.
        /// </summary>
        public StackView() : base()
        {
            WantsLayer = true;
            EdgeInsets = new NSEdgeInsets(0, 4, 0, 4);
            Layer.CornerRadius = CornerRadius;
        }

        public event EventHandler<NSEvent> MouseEnter;
        public event EventHandler<NSEvent> MouseExit;
        public event EventHandler<NSEvent> Click;

        /// <summary>
        /// True between MouseEntered and MouseExited, and recomputed from the real pointer position
        /// whenever tracking areas are rebuilt. MouseUp reads it to decide whether to raise Click.
        /// </summary>
        private bool IsMouseIn { get; set; }

        public override void MouseUp(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException("theEvent", "[NullGuard] theEvent is null.");
            }

            base.MouseUp(theEvent);
            // A press that is dragged out of the view and released outside raises no Click.
            if (IsMouseIn)
            {
                Click?.Invoke(this, theEvent);
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException("theEvent", "[NullGuard] theEvent is null.");
            }

            base.MouseDown(theEvent);
            this.SetBackgroundColor(ClickBackgroundColor);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException("theEvent", "[NullGuard] theEvent is null.");
            }

            IsMouseIn = true;
            base.MouseEntered(theEvent);
            this.SetBackgroundColor(HoverBackgroundColor);
            MouseEnter?.Invoke(this, theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException("theEvent", "[NullGuard] theEvent is null.");
            }

            IsMouseIn = false;
            base.MouseExited(theEvent);
            this.SetBackgroundColor(DefaultBackgroundColor);
            MouseExit?.Invoke(this, theEvent);
        }

        public override void UpdateTrackingAreas()
        {
            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }

            // A tracking area's rect is fixed when it is created, so it is replaced to match the
            // current Bounds after a resize. ActiveAlways keeps enter and exit events coming even
            // when the window is not key.
            _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, this, null);

            AddTrackingArea(_trackingArea);
            // A pointer already inside a new area gets no entered event. The hover state is
            // therefore taken from the current pointer location, converted into view coordinates.
            // With no window, the state is false.
            IsMouseIn = Window != null && IsMouseInRect(ConvertPointFromView(Window.MouseLocationOutsideOfEventStream, null), Bounds);
            this.SetBackgroundColor(IsMouseIn ? HoverBackgroundColor : DefaultBackgroundColor);

            base.UpdateTrackingAreas();
        }

        public override void ResetCursorRects()
        {
            base.ResetCursorRects();
            AddCursorRect(Bounds, NSCursor.PointingHandCursor);
        }

        /// <summary>
        /// Only the disposing path removes and releases the tracking area. The field is nulled so
        /// UpdateTrackingAreas will not try to remove it again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
                _trackingArea.Dispose();
                _trackingArea = null;
            }

            base.Dispose(disposing);
        }
    }
}
