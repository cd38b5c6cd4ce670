// Stands in for Xamarin.Mac AppKit.NSAccessibilityRoles, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public static class NSAccessibilityRoles
    {
        public static readonly NSString MenuItemRole = new NSString("AXMenuItem");
        public static readonly NSString ButtonRole = new NSString("AXButton");
        public static readonly NSString StaticTextRole = new NSString("AXStaticText");

    }
}
