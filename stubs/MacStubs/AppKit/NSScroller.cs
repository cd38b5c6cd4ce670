// Stands in for Xamarin.Mac AppKit.NSScroller, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public class NSScroller : NSControl
    {
        public NSScroller() { }
        public virtual NSScrollerStyle ScrollerStyle { get; set; }
    }
}
