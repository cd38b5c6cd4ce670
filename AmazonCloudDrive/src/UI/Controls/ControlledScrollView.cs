/*
 * A scroll view for Auto Layout that takes wheel events only along an axis it can scroll. Every
 * other event goes up to the next responder, so a scroll view nested inside another lets the outer
 * one handle scrolling across it. The view chooses between the two by comparing the sizes of the
 * event's horizontal and vertical deltas.
 */
namespace Amazon.CloudDrive.UI.Controls
{
    using System;

    using AppKit;

    using CoreGraphics;

    public class ControlledScrollView : NSScrollView
    {
        public ControlledScrollView(CGRect frame) : base(frame)
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
        }

        public ControlledScrollView()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
        }

        public override void ScrollWheel(NSEvent theEvent)
        {
            if (theEvent is null) throw new ArgumentNullException(nameof(theEvent));

            // The start of a gesture is sent to both this view and the next responder, so either
            // one is ready if the gesture continues along its axis.
            if (theEvent.Phase == NSEventPhase.MayBegin)
            {
                base.ScrollWheel(theEvent);
                NextResponder?.ScrollWheel(theEvent);
                return;
            }

            // With no scrollers at all, the event is dropped. It is not forwarded to the next
            // responder.
            if (!HasVerticalScroller && !HasHorizontalScroller)
            {
                return;
            }

            if (HasVerticalScroller && HasHorizontalScroller)
            {
                base.ScrollWheel(theEvent);
                return;
            }

            if (HasVerticalScroller)
            {
                // The dominant axis decides who handles the event, and a tie stays here. For
                // example, dy=-3 and dx=1 scrolls this view, while dx=5 and dy=2 goes to the next
                // responder.
                if (Math.Abs(theEvent.ScrollingDeltaY) >= Math.Abs(theEvent.ScrollingDeltaX))
                {
                    base.ScrollWheel(theEvent);
                }
                else
                {
                    NextResponder?.ScrollWheel(theEvent);
                }

                return;
            }

            // Only a horizontal scroller is left here, so the same comparison is made with the
            // axes swapped.
            if (HasHorizontalScroller && Math.Abs(theEvent.ScrollingDeltaX) >= Math.Abs(theEvent.ScrollingDeltaY))
            {
                base.ScrollWheel(theEvent);
            }
            else
            {
                NextResponder?.ScrollWheel(theEvent);
            }
        }
    }
}
