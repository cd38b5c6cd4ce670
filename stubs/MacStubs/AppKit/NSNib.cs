// Stands in for Xamarin.Mac AppKit.NSNib, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSNib : NSObject
    {
        public NSNib(string nibName, NSBundle bundle) { }
    }
}
