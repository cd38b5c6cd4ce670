// Stands in for Xamarin.Mac AppKit.NSAppearance, AppKit (macOS UI framework): named appearances; the current one is Aqua.
using System;
using System.Linq;
using Foundation;

namespace AppKit
{
    public class NSAppearance : NSObject
    {
        public static readonly NSString NameAqua = new NSString("NSAppearanceNameAqua");
        public static readonly NSString NameDarkAqua = new NSString("NSAppearanceNameDarkAqua");
        public static readonly NSString NameVibrantLight = new NSString("NSAppearanceNameVibrantLight");
        public static readonly NSString NameVibrantDark = new NSString("NSAppearanceNameVibrantDark");
        NSAppearance(string name) { Name = name; }
        public static NSAppearance GetAppearance(NSString name) => name == null ? null : new NSAppearance(name);
        public static NSAppearance CurrentAppearance { get; set; } = new NSAppearance(NameAqua);
        public static NSAppearance CurrentDrawingAppearance => CurrentAppearance;
        public virtual string Name { get; }
        public virtual string FindBestMatch(string[] appearances) => appearances?.FirstOrDefault(a => a == Name) ?? appearances?.FirstOrDefault();
        public override bool Equals(NSObject obj) => obj is NSAppearance other && other.Name == Name;
        public override int GetHashCode() => Name.GetHashCode();
    }
}
