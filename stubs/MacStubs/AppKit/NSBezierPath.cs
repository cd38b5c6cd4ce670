// Stands in for Xamarin.Mac AppKit.NSBezierPath, AppKit (macOS UI framework): keeps its elements and settings; stroking and filling draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using CoreGraphics;

namespace AppKit
{
    public class NSBezierPath : NSObject
    {
        readonly List<CGPoint> _points = new List<CGPoint>();
        public NSBezierPath() { }
        public static NSBezierPath FromRect(CGRect rect) { var p = new NSBezierPath(); p.AppendPathWithRect(rect); return p; }
        public static NSBezierPath FromOvalInRect(CGRect rect) { var p = new NSBezierPath(); p.AppendPathWithOvalInRect(rect); return p; }
        public static NSBezierPath FromRoundedRect(CGRect rect, nfloat xRadius, nfloat yRadius) { var p = new NSBezierPath(); p.AppendPathWithRoundedRect(rect, xRadius, yRadius); return p; }
        public static void StrokeLine(CGPoint point1, CGPoint point2) { }
        public static void FillRect(CGRect rect) { }
        public static void StrokeRect(CGRect rect) { }
        public static void ClipRect(CGRect rect) { }
        public static nfloat DefaultLineWidth { get; set; } = 1;
        public virtual nfloat LineWidth { get; set; } = 1;
        public virtual NSLineCapStyle LineCapStyle { get; set; }
        public virtual NSLineJoinStyle LineJoinStyle { get; set; }
        public virtual NSWindingRule WindingRule { get; set; }
        public virtual CGRect Bounds { get { if (_points.Count == 0) return CGRect.Empty; var minX = _points.Min(p => p.X); var minY = _points.Min(p => p.Y); return new CGRect(minX, minY, _points.Max(p => p.X) - minX, _points.Max(p => p.Y) - minY); } }
        public virtual bool IsEmpty => _points.Count == 0;
        public virtual nint ElementCount => _points.Count;
        public virtual void MoveTo(CGPoint point) => _points.Add(point);
        public virtual void LineTo(CGPoint point) => _points.Add(point);
        public virtual void CurveTo(CGPoint endPoint, CGPoint controlPoint1, CGPoint controlPoint2) => _points.Add(endPoint);
        public virtual void RelativeMoveTo(CGPoint point) => _points.Add(point);
        public virtual void RelativeLineTo(CGPoint point) => _points.Add(point);
        public virtual void ClosePath() { }
        public virtual void RemoveAllPoints() => _points.Clear();
        public virtual void AppendPathWithRect(CGRect rect) { _points.Add(rect.Location); _points.Add(new CGPoint(rect.Right, rect.Bottom)); }
        public virtual void AppendPathWithOvalInRect(CGRect rect) => AppendPathWithRect(rect);
        public virtual void AppendPathWithRoundedRect(CGRect rect, nfloat xRadius, nfloat yRadius) => AppendPathWithRect(rect);
        public virtual void AppendPathWithArc(CGPoint center, nfloat radius, nfloat startAngle, nfloat endAngle) => AppendPathWithRect(new CGRect(center.X - radius, center.Y - radius, 2 * radius, 2 * radius));
        public virtual void AppendPathWithArc(CGPoint center, nfloat radius, nfloat startAngle, nfloat endAngle, bool clockwise) => AppendPathWithArc(center, radius, startAngle, endAngle);
        public virtual void AppendPath(NSBezierPath path) => _points.AddRange(path._points);
        public virtual bool Contains(CGPoint point) => Bounds.Contains(point);
        public virtual void Stroke() { }
        public virtual void Fill() { }
        public virtual void AddClip() { }
        public virtual void SetClip() { }
        public virtual void SetLineDash(nfloat[] pattern, nint phase) { }
        public virtual void TransformUsingAffineTransform(NSAffineTransform transform) { }
    }
}
