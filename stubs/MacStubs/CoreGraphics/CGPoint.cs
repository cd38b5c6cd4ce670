// Stands in for Xamarin.Mac CoreGraphics.CGPoint, CoreGraphics (macOS 2D graphics).
using System;

namespace CoreGraphics
{
    public struct CGPoint : IEquatable<CGPoint>
    {
        public static readonly CGPoint Empty = default;
        public nfloat X { get; set; }
        public nfloat Y { get; set; }
        public CGPoint(nfloat x, nfloat y) { X = x; Y = y; }
        public CGPoint(double x, double y) { X = (nfloat)x; Y = (nfloat)y; }
        public bool IsEmpty => X == 0 && Y == 0;
        public static bool operator ==(CGPoint a, CGPoint b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(CGPoint a, CGPoint b) => !(a == b);
        public static CGPoint operator +(CGPoint p, CGSize s) => new CGPoint(p.X + s.Width, p.Y + s.Height);
        public static CGPoint operator -(CGPoint p, CGSize s) => new CGPoint(p.X - s.Width, p.Y - s.Height);
        public bool Equals(CGPoint other) => this == other;
        public override bool Equals(object obj) => obj is CGPoint other && this == other;
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => $"{{X={X}, Y={Y}}}";
    }
}
