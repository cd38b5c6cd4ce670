// Stands in for Xamarin.Mac AppKit.NSColorSpace, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSColorSpace : NSObject
    {
        public static NSColorSpace DeviceRGBColorSpace { get; } = new NSColorSpace();
        public static NSColorSpace SRGBColorSpace { get; } = new NSColorSpace();
        public static NSColorSpace GenericRGBColorSpace { get; } = new NSColorSpace();
    }
}
