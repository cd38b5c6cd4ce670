// Stands in for Xamarin.Mac AppKit.NSOutlineViewDelegate, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSOutlineViewDelegate : NSObject, INSOutlineViewDelegate
    {
        public NSOutlineViewDelegate() { }
    }
}
