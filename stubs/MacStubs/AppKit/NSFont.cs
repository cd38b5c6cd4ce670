// Stands in for Xamarin.Mac AppKit.NSFont, AppKit (macOS UI framework): a family name, size and weight.
using System;
using System.Linq;
using Foundation;

namespace AppKit
{
    public class NSFont : NSObject
    {
        NSFont(string name, nfloat size, nfloat weight) { FontName = name; PointSize = size; Weight = weight; }
        public static NSFont SystemFontOfSize(nfloat fontSize) => new NSFont(".AppleSystemUIFont", fontSize, NSFontWeight.Regular);
        public static NSFont SystemFontOfSize(nfloat fontSize, nfloat weight) => new NSFont(".AppleSystemUIFont", fontSize, weight);
        public static NSFont BoldSystemFontOfSize(nfloat fontSize) => new NSFont(".AppleSystemUIFontBold", fontSize, NSFontWeight.Bold);
        /// <summary>
        /// Any non-null name gives a font in this stub, unlike AppKit, which returns null when no
        /// installed font has that name.
        /// </summary>
        public static NSFont FromFontName(string fontName, nfloat fontSize) => fontName == null ? null : new NSFont(fontName, fontSize, fontName.Contains("Bold") ? NSFontWeight.Bold : NSFontWeight.Regular);
        public virtual string FontName { get; }
        public virtual string FamilyName => FontName;
        public virtual string DisplayName => FontName;
        public virtual nfloat PointSize { get; }
        internal nfloat Weight { get; }
        public override string ToString() => $"{FontName} {PointSize}pt";
    }
}
