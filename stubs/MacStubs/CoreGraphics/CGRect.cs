// Stands in for Xamarin.Mac CoreGraphics.CGRect, CoreGraphics (macOS 2D graphics).
using System;
using System.Linq;

namespace CoreGraphics
{
    public struct CGRect : IEquatable<CGRect>
    {
        public static readonly CGRect Empty = default;
        public CGPoint Location { get; set; }
        public CGSize Size { get; set; }
        public CGRect(CGPoint location, CGSize size) { Location = location; Size = size; }
        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height) { Location = new CGPoint(x, y); Size = new CGSize(width, height); }
        public CGRect(double x, double y, double width, double height) : this((nfloat)x, (nfloat)y, (nfloat)width, (nfloat)height) { }
        public nfloat X { get => Location.X; set => Location = new CGPoint(value, Y); }
        public nfloat Y { get => Location.Y; set => Location = new CGPoint(X, value); }
        public nfloat Width { get => Size.Width; set => Size = new CGSize(value, Height); }
        public nfloat Height { get => Size.Height; set => Size = new CGSize(Width, value); }
        public nfloat Left => X;
        public nfloat Top => Y;
        public nfloat Right => X + Width;
        public nfloat Bottom => Y + Height;
        public nfloat GetMinX() => X;
        public nfloat GetMinY() => Y;
        public nfloat GetMaxX() => X + Width;
        public nfloat GetMaxY() => Y + Height;
        public nfloat GetMidX() => X + Width / 2;
        public nfloat GetMidY() => Y + Height / 2;
        public bool IsEmpty => Width <= 0 || Height <= 0;
        public bool Contains(CGPoint point) => point.X >= X && point.X < Right && point.Y >= Y && point.Y < Bottom;
        public bool Contains(CGRect rect) => rect.X >= X && rect.Right <= Right && rect.Y >= Y && rect.Bottom <= Bottom;
        public bool IntersectsWith(CGRect rect) => rect.X < Right && X < rect.Right && rect.Y < Bottom && Y < rect.Bottom;
        public CGRect Inset(nfloat dx, nfloat dy) => new CGRect(X + dx, Y + dy, Width - 2 * dx, Height - 2 * dy);
        public void Inflate(nfloat width, nfloat height) { X -= width; Y -= height; Width += 2 * width; Height += 2 * height; }
        public static CGRect Inflate(CGRect rect, nfloat x, nfloat y) { rect.Inflate(x, y); return rect; }
        public void Offset(nfloat dx, nfloat dy) { X += dx; Y += dy; }
        public static bool operator ==(CGRect a, CGRect b) => a.Location == b.Location && a.Size == b.Size;
        public static bool operator !=(CGRect a, CGRect b) => !(a == b);
        public bool Equals(CGRect other) => this == other;
        public override bool Equals(object obj) => obj is CGRect other && this == other;
        public override int GetHashCode() => HashCode.Combine(Location, Size);
        public override string ToString() => $"{{X={X},Y={Y},Width={Width},Height={Height}}}";
        public CGRect UnionWith(CGRect rect) { if (IsEmpty) return rect; if (rect.IsEmpty) return this; var x = (nfloat)Math.Min((double)X, (double)rect.X); var y = (nfloat)Math.Min((double)Y, (double)rect.Y); return new CGRect(x, y, (nfloat)Math.Max((double)Right, (double)rect.Right) - x, (nfloat)Math.Max((double)Bottom, (double)rect.Bottom) - y); }
        public CGRect Intersect(CGRect rect) { var x = (nfloat)Math.Max((double)X, (double)rect.X); var y = (nfloat)Math.Max((double)Y, (double)rect.Y); var r = (nfloat)Math.Min((double)Right, (double)rect.Right); var b = (nfloat)Math.Min((double)Bottom, (double)rect.Bottom); return r < x || b < y ? Empty : new CGRect(x, y, r - x, b - y); }
    }
}
