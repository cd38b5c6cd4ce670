// Stands in for Xamarin.Mac AppKit.NSTableViewDataSource, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSTableViewDataSource : NSObject, INSTableViewDataSource
    {
        public NSTableViewDataSource() { }
        public virtual nint GetRowCount(NSTableView tableView) => 0;
    }
}
