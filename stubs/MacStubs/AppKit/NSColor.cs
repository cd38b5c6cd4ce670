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
        public static NSColor FromCalibratedRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);
        public static NSColor FromCalibratedRgb(nfloat red, nfloat green, nfloat blue) => new NSColor(red, green, blue, 1);
        public static NSColor FromDeviceRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);
        public static NSColor FromSrgb(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);
        public static NSColor FromWhite(nfloat white, nfloat alpha) => new NSColor(white, white, white, alpha);
        public static NSColor FromCalibratedWhite(nfloat white, nfloat alpha) => new NSColor(white, white, white, alpha);
        public static NSColor FromCGColor(CGColor color) => color == null ? null : new NSColor(color.Components[0], color.Components[1], color.Components[2], color.Components[3]);
        public static NSColor FromName(string name) => new NSColor(0, 0, 0, 1, name);
        public static NSColor Clear => new NSColor(0, 0, 0, 0, "clearColor");
        public static NSColor White => new NSColor(1, 1, 1, 1, "whiteColor");
        public static NSColor Black => new NSColor(0, 0, 0, 1, "blackColor");
        public static NSColor Red => new NSColor(1, 0, 0, 1, "redColor");
        public static NSColor Green => new NSColor(0, 1, 0, 1, "greenColor");
        public static NSColor Blue => new NSColor(0, 0, 1, 1, "blueColor");
        public static NSColor Gray => new NSColor(0.5f, 0.5f, 0.5f, 1, "grayColor");
        public static NSColor LightGray => new NSColor(2 / 3f, 2 / 3f, 2 / 3f, 1, "lightGrayColor");
        public static NSColor DarkGray => new NSColor(1 / 3f, 1 / 3f, 1 / 3f, 1, "darkGrayColor");
        public static NSColor ControlText => new NSColor(0, 0, 0, 0.85f, "controlTextColor");
        public static NSColor SecondaryLabelColor => new NSColor(0, 0, 0, 0.5f, "secondaryLabelColor");
        public static NSColor LabelColor => new NSColor(0, 0, 0, 0.85f, "labelColor");
        public static NSColor ControlBackground => new NSColor(1, 1, 1, 1, "controlBackgroundColor");
        public static NSColor WindowBackground => new NSColor(0.93f, 0.93f, 0.93f, 1, "windowBackgroundColor");
        public static NSColor SelectedControl => new NSColor(0.7f, 0.84f, 1, 1, "selectedControlColor");
        public static NSColor Highlight => new NSColor(1, 1, 1, 1, "highlightColor");
        public static NSColor Grid => new NSColor(0.8f, 0.8f, 0.8f, 1, "gridColor");
        public virtual nfloat RedComponent { get; }
        public virtual nfloat GreenComponent { get; }
        public virtual nfloat BlueComponent { get; }
        public virtual nfloat AlphaComponent { get; }
        public virtual void GetRgba(out nfloat red, out nfloat green, out nfloat blue, out nfloat alpha) { red = RedComponent; green = GreenComponent; blue = BlueComponent; alpha = AlphaComponent; }
        public virtual NSColor ColorWithAlphaComponent(nfloat alpha) => new NSColor(RedComponent, GreenComponent, BlueComponent, alpha);
        public virtual NSColor UsingColorSpace(NSColorSpace space) => this;
        public virtual NSColor UsingColorSpace(string colorSpaceName) => this;
        public virtual NSColor BlendedColor(nfloat fraction, NSColor color) => new NSColor(RedComponent + (color.RedComponent - RedComponent) * fraction, GreenComponent + (color.GreenComponent - GreenComponent) * fraction, BlueComponent + (color.BlueComponent - BlueComponent) * fraction, AlphaComponent + (color.AlphaComponent - AlphaComponent) * fraction);
        public virtual NSColor HighlightWithLevel(nfloat val) => BlendedColor(val, White);
        public virtual NSColor ShadowWithLevel(nfloat val) => BlendedColor(val, Black);
        public virtual CGColor CGColor => new CGColor(RedComponent, GreenComponent, BlueComponent, AlphaComponent);
        public virtual void Set() { }
        public virtual void SetFill() { }
        public virtual void SetStroke() { }
        public override bool Equals(NSObject obj) => obj is NSColor c && c.RedComponent == RedComponent && c.GreenComponent == GreenComponent && c.BlueComponent == BlueComponent && c.AlphaComponent == AlphaComponent;
        public override int GetHashCode() => HashCode.Combine(RedComponent, GreenComponent, BlueComponent, AlphaComponent);
        public override string ToString() => _name ?? $"NSCalibratedRGBColorSpace {RedComponent} {GreenComponent} {BlueComponent} {AlphaComponent}";
    }
}
