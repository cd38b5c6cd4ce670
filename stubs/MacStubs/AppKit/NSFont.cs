// Stands in for Xamarin.Mac AppKit.NSFont, AppKit (macOS UI framework): a family name, size and weight.
using System;
using System.Linq;
using Foundation;
using CoreGraphics;

namespace AppKit
{
    public class NSFont : NSObject
    {
        NSFont(string name, nfloat size, nfloat weight) { FontName = name; PointSize = size; Weight = weight; }
        public static NSFont SystemFontOfSize(nfloat fontSize) => new NSFont(".AppleSystemUIFont", fontSize, NSFontWeight.Regular);
        public static NSFont SystemFontOfSize(nfloat fontSize, nfloat weight) => new NSFont(".AppleSystemUIFont", fontSize, weight);
        public static NSFont BoldSystemFontOfSize(nfloat fontSize) => new NSFont(".AppleSystemUIFontBold", fontSize, NSFontWeight.Bold);
        public static NSFont LabelFontOfSize(nfloat fontSize) => SystemFontOfSize(fontSize);
        public static NSFont UserFontOfSize(nfloat fontSize) => SystemFontOfSize(fontSize);
        public static NSFont MonospacedDigitSystemFontOfSize(nfloat fontSize, nfloat weight) => SystemFontOfSize(fontSize, weight);
        public static NSFont FromFontName(string fontName, nfloat fontSize) => fontName == null ? null : new NSFont(fontName, fontSize, fontName.Contains("Bold") ? NSFontWeight.Bold : NSFontWeight.Regular);
        public static nfloat SystemFontSize => 13;
        public static nfloat SmallSystemFontSize => 11;
        public static nfloat LabelFontSize => 10;
        public virtual string FontName { get; }
        public virtual string FamilyName => FontName;
        public virtual string DisplayName => FontName;
        public virtual nfloat PointSize { get; }
        internal nfloat Weight { get; }
        public virtual nfloat Ascender => PointSize * 0.95f;
        public virtual nfloat Descender => -PointSize * 0.25f;
        public virtual nfloat LeadingValue => 0;
        public virtual nfloat CapHeight => PointSize * 0.7f;
        public virtual nfloat XHeight => PointSize * 0.5f;
        public virtual CGRect BoundingRectForFont => new CGRect(0, Descender, PointSize, PointSize * 1.2f);
        public virtual NSFont WithSize(nfloat fontSize) => new NSFont(FontName, fontSize, Weight);
        public override string ToString() => $"{FontName} {PointSize}pt";
    }
}
