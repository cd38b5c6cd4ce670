/*
 * Extension helpers for NSView: layer-backed background colours, removing and visiting subviews,
 * setting an identifier, and debug drawing of constraints. drawConstraints strokes red lines for
 * Leading and Top constraints, choosing a drawing routine from the attribute-to-handler table.
 * Constraints with any other attribute are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;

namespace AppKit
{
    public static class NSViewExtensions
    {
        /// <summary>
        /// Only Leading and Top have handlers, so drawConstraints skips constraints on any other
        /// attribute.
        /// </summary>
        private static Dictionary<NSLayoutAttribute, Action<NSView, NSLayoutConstraint>> _layoutHash = new ()
        {
            {NSLayoutAttribute.Leading, DrawLeadingConstraint},
            {NSLayoutAttribute.Top, DrawTopConstraint}
        };

        public static void SetBackgroundColor(this NSView nsView, CGColor backgroundColor)
        {
            _ = nsView ?? throw new ArgumentNullException(nameof (nsView));
           _ = backgroundColor ?? throw new ArgumentNullException(nameof (backgroundColor));
            // Layer is only guaranteed to exist once the view is layer-backed, so WantsLayer must
            // be set before Layer is used.
            nsView.WantsLayer = true;
            nsView.Layer.BackgroundColor = backgroundColor;
        }

        public static void SetBackgroundColor(this NSView nsView, NSColor backgroundColor)
        {
            _ = nsView ?? throw new ArgumentNullException(nameof (nsView));
            _ = backgroundColor ?? throw new ArgumentNullException(nameof (backgroundColor));
            nsView.SetBackgroundColor(backgroundColor.CGColor);
        }

        public static void RemoveAllSubviews(this NSView rootView)
        {
            _ = rootView ?? throw new ArgumentNullException(nameof (rootView));
            foreach (var subview in rootView.Subviews)
            {
                subview.RemoveFromSuperview();
            }
        }

        /// <summary>
        /// Intended to run while a graphics context is current, such as inside DrawRect. Saving and
        /// restoring the state keeps the red stroke colour from leaking into later drawing.
        /// </summary>
        public static void drawConstraints(this NSView view, NSLayoutAttribute attribute = NSLayoutAttribute.NoAttribute)
        {
            _ = view ?? throw new ArgumentNullException(nameof (view));
            NSGraphicsContext.CurrentContext?.SaveGraphicsState();
            NSColor.Red.SetStroke();
            // NoAttribute means no filter. For example, passing Top keeps only constraints whose
            // first attribute is Top, and those are drawn by DrawTopConstraint.
            var constraints = view.Constraints.Where(c => attribute == NSLayoutAttribute.NoAttribute || c.FirstAttribute == attribute);
            foreach (var constraint in constraints)
            {
                if (_layoutHash.ContainsKey(constraint.FirstAttribute))
                {
                    _layoutHash[constraint.FirstAttribute].Invoke(view, constraint);
                }
            }

            NSGraphicsContext.CurrentContext?.RestoreGraphicsState();
        }

        /// <summary>
        /// Visits children before their parent, and never calls the action on root itself. For a
        /// root containing A, which contains B, the calls are action(B) and then action(A).
        /// </summary>
        public static void PostOrderVisitDescendants(this NSView root, Action<NSView> action)
        {
            _ = root ?? throw new ArgumentNullException(nameof (root));
            _ = action ?? throw new ArgumentNullException(nameof (action));
            foreach (var subview in root.Subviews)
            {
                subview.PostOrderVisitDescendants(action);
                action(subview);
            }
        }

        private static void DrawLeadingConstraint(NSView view, NSLayoutConstraint constraint)
        {
            // Subview frames are in this view's coordinate space. This view's own Frame is in its
            // superview's space, so when the second item is the view itself, its Bounds are used
            // instead.
            var secondView = constraint.SecondItem as NSView;
            // Starts at the right edge, vertical midpoint, of the second item and ends at the left
            // edge, vertical midpoint, of the first item.
            nfloat x1 = secondView.Frame.GetMaxX();
            nfloat y1 = secondView.Frame.GetMidY();
            if (secondView == view)
            {
                x1 = view.Bounds.GetMinX();
                y1 = view.Bounds.GetMidY();
            }
            var firstView = constraint.FirstItem as NSView;
            nfloat x2 = firstView.Frame.GetMinX();
            nfloat y2 = firstView.Frame.GetMidY();
            NSBezierPath.StrokeLine(new CGPoint(x1, y1), new CGPoint(x2, y2));
        }

        private static void DrawTopConstraint(NSView view, NSLayoutConstraint constraint)
        {
            var secondView = constraint.SecondItem as NSView;
            // Starts at the minimum X and maximum Y of the second item, or at the bounds origin
            // when the second item is this view, and ends at the frame origin of the first item.
            nfloat x1 = secondView.Frame.GetMinX();
            nfloat y1 = secondView.Frame.GetMaxY();
            if (secondView == view)
            {
                x1 = view.Bounds.GetMinX();
                y1 = view.Bounds.GetMinY();
            }
            var firstView = constraint.FirstItem as NSView;
            nfloat x2 = firstView.Frame.GetMinX();
            nfloat y2 = firstView.Frame.GetMinY();
            NSBezierPath.StrokeLine(new CGPoint(x1, y1), new CGPoint(x2, y2));
        }

        public static void SetIdentifier(this NSView view, string identifier)
        {
            _ = view ?? throw new ArgumentNullException(nameof (view));
            _ = identifier ?? throw new ArgumentNullException(nameof (identifier));
            view.Identifier = identifier;
        }
    }
}
