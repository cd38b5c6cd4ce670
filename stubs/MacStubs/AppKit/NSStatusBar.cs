// Stands in for Xamarin.Mac AppKit.NSStatusBar, AppKit (macOS UI framework): keeps its status items.
using System;
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
    public class NSStatusBar : NSObject
    {
        readonly List<NSStatusItem> _items = new List<NSStatusItem>();
        public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar();
        public virtual NSStatusItem CreateStatusItem(nfloat length) { var item = new NSStatusItem { Length = length }; _items.Add(item); return item; }
        public virtual NSStatusItem CreateStatusItem(NSStatusItemLength length) => CreateStatusItem((nfloat)(int)length);
        public virtual void RemoveStatusItem(NSStatusItem item) => _items.Remove(item);
        public virtual nfloat Thickness => 22;
    }
}
