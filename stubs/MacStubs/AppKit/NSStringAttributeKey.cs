// Stands in for Xamarin.Mac AppKit.NSStringAttributeKey, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public static class NSStringAttributeKey
    {
        public static readonly NSString Font = new NSString("NSFont");
        public static readonly NSString ForegroundColor = new NSString("NSColor");
        public static readonly NSString BackgroundColor = new NSString("NSBackgroundColor");
        public static readonly NSString UnderlineColor = new NSString("NSUnderlineColor");
        public static readonly NSString UnderlineStyle = new NSString("NSUnderline");
        public static readonly NSString ParagraphStyle = new NSString("NSParagraphStyle");
        public static readonly NSString Shadow = new NSString("NSShadow");
        public static readonly NSString Link = new NSString("NSLink");
        public static readonly NSString Cursor = new NSString("NSCursor");
        public static readonly NSString ToolTip = new NSString("NSToolTip");
        public static readonly NSString BaselineOffset = new NSString("NSBaselineOffset");
        public static readonly NSString KerningAdjustment = new NSString("NSKern");
    }
}
