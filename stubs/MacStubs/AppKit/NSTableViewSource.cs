// Stands in for Xamarin.Mac AppKit.NSTableViewSource, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSTableViewSource : NSObject, INSTableViewDataSource, INSTableViewDelegate
    {
        public NSTableViewSource() { }
    }
}
