using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Amazon.CloudDrive.UI.Controls
{
    /// <summary>
    /// View that fills and strokes its bounds as a rectangle whose four corners each take their own
    /// radius (L = bottom-left, T = top-left, R = top-right, B = bottom-right), optionally dashed.
    /// </summary>
    [Register("RoundedNSView")]
    public class RoundedNSView : NSView
    {
        public RoundedNSView()
        {
        }

        public RoundedNSView(IntPtr handle) : base(handle)
        {
        }

        public NSColor BackgroundColor { get; set; } = NSColor.Clear;

        public NSColor StrokeColor { get; set; } = NSColor.Clear;

        public float StrokeWidth { get; set; }

        /// <summary>Length of the dashes and gaps of the stroke; 0 draws a solid line.</summary>
        public float StrokeDash { get; set; }

        public LayoutParams CornerRadius { get; set; } = LayoutParams.FromLTRB(0);

        /// <summary>When set, NSView's own drawing runs before the rounded shape.</summary>
        public bool DrawBaseRect { get; set; } = true;

        public override bool IsFlipped => false;

        /// <summary>
        /// The outline of the view, inset by half the stroke so that the line stays inside the
        /// bounds. A corner without a radius (0 or NaN) stays square.
        /// </summary>
        public NSBezierPath CreatePath()
        {
            var inset = StrokeWidth / 2;
            var rect = Bounds.Inset(inset, inset);
            var maxRadius = (float)Math.Min(rect.Width, rect.Height) / 2;
            float Radius(float value) => float.IsNaN(value) ? 0 : Math.Max(0, Math.Min(value, maxRadius));
            var bottomLeft = Radius(CornerRadius.L);
            var topLeft = Radius(CornerRadius.T);
            var topRight = Radius(CornerRadius.R);
            var bottomRight = Radius(CornerRadius.B);

            // Not flipped: the bottom edge is at the smallest y.
            nfloat left = rect.GetMinX(), right = rect.GetMaxX(), bottom = rect.GetMinY(), top = rect.GetMaxY();
            var path = new NSBezierPath();
            path.MoveTo(new CGPoint(left + bottomLeft, bottom));
            path.LineTo(new CGPoint(right - bottomRight, bottom));
            path.CurveTo(new CGPoint(right, bottom + bottomRight), new CGPoint(right, bottom), new CGPoint(right, bottom));
            path.LineTo(new CGPoint(right, top - topRight));
            path.CurveTo(new CGPoint(right - topRight, top), new CGPoint(right, top), new CGPoint(right, top));
            path.LineTo(new CGPoint(left + topLeft, top));
            path.CurveTo(new CGPoint(left, top - topLeft), new CGPoint(left, top), new CGPoint(left, top));
            path.LineTo(new CGPoint(left, bottom + bottomLeft));
            path.CurveTo(new CGPoint(left + bottomLeft, bottom), new CGPoint(left, bottom), new CGPoint(left, bottom));
            path.ClosePath();
            return path;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            if (DrawBaseRect)
            {
                base.DrawRect(dirtyRect);
            }

            var path = CreatePath();
            BackgroundColor?.SetFill();
            path.Fill();

            if (StrokeWidth > 0)
            {
                path.LineWidth = StrokeWidth;
                if (StrokeDash > 0)
                {
                    path.SetLineDash(new nfloat[] { StrokeDash, StrokeDash }, 0);
                }
                StrokeColor?.SetStroke();
                path.Stroke();
            }
        }
    }
}
