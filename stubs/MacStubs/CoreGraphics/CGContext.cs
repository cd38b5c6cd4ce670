// Stands in for Xamarin.Mac CoreGraphics.CGContext, CoreGraphics (macOS 2D graphics): records nothing: every drawing call does nothing.
using System;

namespace CoreGraphics
{
    public class CGContext : IDisposable
    {
        public CGContext() { }
        public void SaveState() { }
        public void RestoreState() { }
        public void SetFillColor(CGColor color) { }
        public void SetStrokeColor(CGColor color) { }
        public void SetFillColor(nfloat red, nfloat green, nfloat blue, nfloat alpha) { }
        public void SetStrokeColor(nfloat red, nfloat green, nfloat blue, nfloat alpha) { }
        public void SetLineWidth(nfloat w) { }
        public void SetLineCap(CGLineCap cap) { }
        public void SetLineJoin(CGLineJoin join) { }
        public void SetLineDash(nfloat phase, nfloat[] lengths) { }
        public void SetAlpha(nfloat alpha) { }
        public void SetShadow(CGSize offset, nfloat blur, CGColor color) { }
        public void AddPath(CGPath path) { }
        public void AddRect(CGRect rect) { }
        public void AddEllipseInRect(CGRect rect) { }
        public void AddArc(nfloat x, nfloat y, nfloat radius, nfloat startAngle, nfloat endAngle, bool clockwise) { }
        public void MoveTo(nfloat x, nfloat y) { }
        public void AddLineToPoint(nfloat x, nfloat y) { }
        public void ClosePath() { }
        public void BeginPath() { }
        public void StrokePath() { }
        public void FillPath() { }
        public void DrawPath(CGPathDrawingMode mode) { }
        public void FillRect(CGRect rect) { }
        public void StrokeRect(CGRect rect) { }
        public void FillEllipseInRect(CGRect rect) { }
        public void ClearRect(CGRect rect) { }
        public void Clip() { }
        public void ClipToRect(CGRect rect) { }
        public void ClipToMask(CGRect rect, CGImage mask) { }
        public void DrawImage(CGRect rect, CGImage image) { }
        public void TranslateCTM(nfloat tx, nfloat ty) { }
        public void ScaleCTM(nfloat sx, nfloat sy) { }
        public void RotateCTM(nfloat angle) { }
        public void SetBlendMode(CGBlendMode mode) { }
        public void Dispose() { }
    }
}
