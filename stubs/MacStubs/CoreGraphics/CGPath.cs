// Stands in for Xamarin.Mac CoreGraphics.CGPath, CoreGraphics (macOS 2D graphics): keeps the rectangle it covers.
using System;
using System.Linq;

namespace CoreGraphics
{
    public class CGPath : IDisposable
    {
        public CGPath() { }
        public static CGPath FromRect(CGRect rectangle) => new CGPath { BoundingBox = rectangle };
        public static CGPath FromRoundedRect(CGRect rectangle, nfloat cornerWidth, nfloat cornerHeight) => new CGPath { BoundingBox = rectangle };
        public static CGPath EllipseFromRect(CGRect boundingRect) => new CGPath { BoundingBox = boundingRect };
        public CGRect BoundingBox { get; private set; }
        public bool IsEmpty => BoundingBox.IsEmpty;
        public void MoveToPoint(nfloat x, nfloat y) { }
        public void AddLineToPoint(nfloat x, nfloat y) { }
        public void AddRect(CGRect rect) => BoundingBox = BoundingBox.IsEmpty ? rect : BoundingBox;
        public void AddArc(nfloat x, nfloat y, nfloat radius, nfloat startAngle, nfloat endAngle, bool clockwise) { }
        public void CloseSubpath() { }
        public bool ContainsPoint(CGPoint point, bool eoFill) => BoundingBox.Contains(point);
        public void Dispose() { }
        public void AddRoundedRect(CGRect rect, nfloat cornerWidth, nfloat cornerHeight) => AddRect(rect);
    }
}
