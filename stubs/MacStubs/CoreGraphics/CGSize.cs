// Stands in for Xamarin.Mac CoreGraphics.CGSize, CoreGraphics (macOS 2D graphics).
using System;

namespace CoreGraphics
{
    public struct CGSize : IEquatable<CGSize>
    {
        public static readonly CGSize Empty = default;
        public nfloat Width { get; set; }
        public nfloat Height { get; set; }
        public CGSize(nfloat width, nfloat height) { Width = width; Height = height; }
        public CGSize(double width, double height) { Width = (nfloat)width; Height = (nfloat)height; }
        public bool IsEmpty => Width == 0 && Height == 0;
        public static bool operator ==(CGSize a, CGSize b) => a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(CGSize a, CGSize b) => !(a == b);
        public static CGSize operator +(CGSize a, CGSize b) => new CGSize(a.Width + b.Width, a.Height + b.Height);
        public static CGSize operator -(CGSize a, CGSize b) => new CGSize(a.Width - b.Width, a.Height - b.Height);
        public bool Equals(CGSize other) => this == other;
        public override bool Equals(object obj) => obj is CGSize other && this == other;
        public override int GetHashCode() => HashCode.Combine(Width, Height);
        public override string ToString() => $"{{Width={Width}, Height={Height}}}";
    }
}
