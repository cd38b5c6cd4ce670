// Stands in for Xamarin.Mac AppKit.NSColor, AppKit (macOS UI framework): keeps its components (calibrated RGB); named colours are fixed values.
using System;
using Foundation;
using CoreGraphics;

namespace AppKit
{
    public class NSColor : NSObject
    {
        NSColor(nfloat r, nfloat g, nfloat b, nfloat a, string name = null) { RedComponent = r; GreenComponent = g; BlueComponent = b; AlphaComponent = a; _name = name; }
        readonly string _name;
        public static NSColor FromRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);
        public static NSColor FromRgba(int red, int green, int blue, int alpha) => new NSColor(red / 255f, green / 255f, blue / 255f, alpha / 255f);
        public static NSColor FromRgb(nfloat red, nfloat green, nfloat blue) => new NSColor(red, green, blue, 1);
        public static NSColor FromRgb(int red, int green, int blue) => FromRgba(red, green, blue, 255);
        public static NSColor FromDeviceRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);
        public static NSColor FromWhite(nfloat white, nfloat alpha) => new NSColor(white, white, white, alpha);
        /// <summary>
        /// Gives opaque black that only carries the name, where AppKit looks the colour up by name
        /// and gives null if none is found.
        /// </summary>
        public static NSColor FromName(string name) => new NSColor(0, 0, 0, 1, name);
        public static NSColor Clear => new NSColor(0, 0, 0, 0, "clearColor");
        public static NSColor White => new NSColor(1, 1, 1, 1, "whiteColor");
        public static NSColor Black => new NSColor(0, 0, 0, 1, "blackColor");
        public static NSColor Red => new NSColor(1, 0, 0, 1, "redColor");
        public static NSColor LabelColor => new NSColor(0, 0, 0, 0.85f, "labelColor");
        public static NSColor Highlight => new NSColor(1, 1, 1, 1, "highlightColor");
        public static NSColor Grid => new NSColor(0.8f, 0.8f, 0.8f, 1, "gridColor");
        public virtual nfloat RedComponent { get; }
        public virtual nfloat GreenComponent { get; }
        public virtual nfloat BlueComponent { get; }
        public virtual nfloat AlphaComponent { get; }
        /// <summary>
        /// Returns the same colour unconverted, where AppKit converts it to the space and gives
        /// null when it cannot.
        /// </summary>
        public virtual NSColor UsingColorSpace(NSColorSpace space) => this;
        public virtual NSColor UsingColorSpace(string colorSpaceName) => this;
        public virtual CGColor CGColor => new CGColor(RedComponent, GreenComponent, BlueComponent, AlphaComponent);
        public virtual void Set() { }
        public virtual void SetFill() { }
        public virtual void SetStroke() { }
        public override bool Equals(NSObject obj) => obj is NSColor c && c.RedComponent == RedComponent && c.GreenComponent == GreenComponent && c.BlueComponent == BlueComponent && c.AlphaComponent == AlphaComponent;
        public override int GetHashCode() => HashCode.Combine(RedComponent, GreenComponent, BlueComponent, AlphaComponent);
        public override string ToString() => _name ?? $"NSCalibratedRGBColorSpace {RedComponent} {GreenComponent} {BlueComponent} {AlphaComponent}";
    }
}
