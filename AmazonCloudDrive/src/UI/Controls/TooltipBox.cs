/*
 * Draws a bordered, rounded rectangle with an optional triangular pointer on its left side, as one
 * NSBezierPath. The path is built inside the bounds inset by BorderWidth. When PointerHeight is
 * above zero, the body shifts right by that amount and the pointer tip touches the inset left
 * edge. Each corner, including the three joints of the pointer, is rounded the same way: the path
 * stops short of the corner with PointCloseTo and curves through it.
 */
using System;
using CoreGraphics;
using AppKit;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Controls
{
    public class TooltipBox : NSBox
    {

        /// <summary>
        /// These overrides keep plain stored values that DrawRect reads. A PointerHeight of 0 means
        /// no pointer, and a PointerVerticalPosition of 0 means the pointer is centered.
        /// </summary>
        public override nfloat CornerRadius { get; set; } = 10;
        public override nfloat BorderWidth { get; set; } = 1;
        public override NSColor BorderColor { get; set; } = Theme.Colors.Secondary3.GetNSColor();
        public NSColor BackgroundColor { get; set; } = Theme.Colors.Background.GetNSColor();
        public nfloat PointerHeight { get; set; } = 0;
        public nfloat PointerVerticalPosition { get; set; } = 0;
        public nfloat PointerJointsRadius { get; set; } = 6;

        public TooltipBox()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            TitlePosition = NSTitlePosition.NoTitle;
            Title = string.Empty;
            // The box is untitled and its own fill is clear, so only the path drawn in DrawRect
            // shows.
            FillColor = NSColor.Clear;
            BoxType = NSBoxType.Custom;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            // Insetting by BorderWidth keeps the stroke, which is centered on the path, within the
            // bounds.
            CGRect drawingRect = CGRect.Inflate(Bounds, -BorderWidth, -BorderWidth);

            // These are the body's corners. origin is bottom-left and originTop is top-left, both
            // moved right by PointerHeight. pointBottom is the top-right corner and pointTop the
            // bottom-right.
            CGPoint origin = new CGPoint(drawingRect.X + PointerHeight, drawingRect.Y);
            CGPoint originTop = new CGPoint(drawingRect.X + PointerHeight, drawingRect.Y + drawingRect.Height);
            CGPoint pointBottom = new CGPoint(drawingRect.X + drawingRect.Width, drawingRect.Y + drawingRect.Height);
            CGPoint pointTop = new CGPoint(drawingRect.X + drawingRect.Width, drawingRect.Y);

            NSBezierPath result = new NSBezierPath();

            // Each corner is rounded by stopping CornerRadius short of it, then curving to a point
            // CornerRadius along the next side. Both control points sit on the corner itself.
            result.MoveTo(PointCloseTo(origin, pointTop, CornerRadius));
            result.CurveTo(PointCloseTo(origin, originTop, CornerRadius), origin, origin);

            if (PointerHeight > 0)
            {
                nfloat startingLeftPoint = drawingRect.X;
                // A positive PointerVerticalPosition is used as the tip's y. Otherwise the tip
                // sits at half the bounds height.
                nfloat startingVerticalPosition = PointerVerticalPosition > 0 ? PointerVerticalPosition : Bounds.Height / 2;

                // The tip is kept far enough from the top and bottom that the pointer stays clear
                // of the rounded corners. For example, an inset height of 100, CornerRadius 10 and
                // PointerHeight 8 clamp the tip's y to between 18 and 82.
                if (startingVerticalPosition < (CornerRadius + PointerHeight))
                {
                    startingVerticalPosition = CornerRadius + PointerHeight;
                }

                if (startingVerticalPosition > (drawingRect.Height - (CornerRadius + PointerHeight)))
                {
                    startingVerticalPosition = drawingRect.Height - (CornerRadius + PointerHeight);
                }

                // middleTop and middleBottom lie on the body's left edge, PointerHeight below and
                // above the tip, so the pointer is twice PointerHeight tall. Its joints are
                // rounded with PointerJointsRadius rather than CornerRadius.
                CGPoint start = new CGPoint(startingLeftPoint, startingVerticalPosition);
                CGPoint middleTop = new CGPoint(startingLeftPoint + PointerHeight, startingVerticalPosition - PointerHeight);
                CGPoint middleBottom = new CGPoint(startingLeftPoint + PointerHeight, startingVerticalPosition + PointerHeight);

                result.LineTo(PointCloseTo(middleTop, origin, PointerJointsRadius));
                result.CurveTo(PointCloseTo(middleTop, start, PointerJointsRadius), middleTop, middleTop);

                result.LineTo(PointCloseTo(start, middleTop, PointerJointsRadius));
                result.CurveTo(PointCloseTo(start, middleBottom, PointerJointsRadius), start, start);

                result.LineTo(PointCloseTo(middleBottom, start, PointerJointsRadius));
                result.CurveTo(PointCloseTo(middleBottom, originTop, PointerJointsRadius), middleBottom, middleBottom);
            }

            result.LineTo(PointCloseTo(originTop, origin, CornerRadius));
            result.CurveTo(PointCloseTo(originTop, pointBottom, CornerRadius), originTop, originTop);

            result.LineTo(PointCloseTo(pointBottom, originTop, CornerRadius));
            result.CurveTo(PointCloseTo(pointBottom, pointTop, CornerRadius), pointBottom, pointBottom);

            result.LineTo(PointCloseTo(pointTop, pointBottom, CornerRadius));
            result.CurveTo(PointCloseTo(pointTop, origin, CornerRadius), pointTop, pointTop);
            result.ClosePath();

            // The stroke comes before the fill, so an opaque fill covers the stroke's inner half
            // and only the outer half shows as the border.
            if (BorderWidth > 0)
            {
                BorderColor.SetStroke();
                result.LineWidth = BorderWidth;
                result.Stroke();
            }

            BackgroundColor.SetFill();
            result.Fill();
        }

        /// <summary>
        /// Returns the point delta along the direction from 'from' toward 'to'. For example, from
        /// (0,0) toward (3,4) with delta 10 gives (6,8), which may lie past 'to'. A zero-length
        /// segment returns 'from', which avoids dividing by zero.
        /// </summary>
        private CGPoint PointCloseTo(CGPoint from, CGPoint to, nfloat delta)
        {
            var deltaX = to.X - from.X;
            var deltaY = to.Y - from.Y;
            var length = (nfloat)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);

            if (length < nfloat.Epsilon)
            {
                return from;
            }

            var normalizedDeltaX = delta * deltaX / length;
            var normalizedDeltaY = delta * deltaY / length;

            var resultX = from.X + normalizedDeltaX;
            var resultY = from.Y + normalizedDeltaY;

            return new CGPoint(resultX, resultY);
        }
    }
}
