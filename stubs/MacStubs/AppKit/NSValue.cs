// Stands in for Xamarin.Mac AppKit.NSValue, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSValue : NSObject
    {
        public NSValue() { }
    }
}
