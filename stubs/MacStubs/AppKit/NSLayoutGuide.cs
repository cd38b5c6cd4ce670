// Stands in for Xamarin.Mac AppKit.NSLayoutGuide, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSLayoutGuide : NSObject
    {
        public NSView OwningView { get; set; }
        public string Identifier { get; set; }
    }
}
