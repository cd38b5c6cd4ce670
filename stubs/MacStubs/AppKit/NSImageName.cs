// Stands in for Xamarin.Mac AppKit.NSImageName, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public static class NSImageName
    {
        public static readonly NSString StatusAvailable = new NSString("NSStatusAvailable");
        public static readonly NSString StatusUnavailable = new NSString("NSStatusUnavailable");
        public static readonly NSString StatusPartiallyAvailable = new NSString("NSStatusPartiallyAvailable");
        public static readonly NSString Caution = new NSString("NSCaution");
        public static readonly NSString Folder = new NSString("NSFolder");
    }
}
