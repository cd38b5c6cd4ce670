// Stands in for Xamarin.Mac AppKit.NSTabViewDelegate, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSTabViewDelegate : NSObject, INSTabViewDelegate
    {
        public virtual void DidSelect(NSTabView tabView, NSTabViewItem item) { }
    }
}
