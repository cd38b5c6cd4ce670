// Stands in for Xamarin.Mac AppKit.NSOutlineViewDataSource, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSOutlineViewDataSource : NSObject, INSOutlineViewDataSource
    {
        public NSOutlineViewDataSource() { }
        public virtual nint GetChildrenCount(NSOutlineView outlineView, NSObject item) => 0;
        public virtual NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item) => null;
        public virtual bool ItemExpandable(NSOutlineView outlineView, NSObject item) => false;
    }
}
