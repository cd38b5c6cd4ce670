// Stands in for Xamarin.Mac AppKit.NSScreen, AppKit (macOS UI framework): one screen of 1920 by 1080 points.
using System;
using Foundation;
using CoreGraphics;

namespace AppKit
{
    public class NSScreen : NSObject
    {
        public static NSScreen MainScreen { get; } = new NSScreen();
        public static NSScreen[] Screens => new[] { MainScreen };
        public CGRect Frame => new CGRect(0, 0, 1920, 1080);
        public CGRect VisibleFrame => new CGRect(0, 0, 1920, 1055);
        public nfloat BackingScaleFactor => 1;
        public NSDictionary DeviceDescription => new NSDictionary();
    }
}
