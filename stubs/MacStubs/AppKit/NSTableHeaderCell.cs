// Stands in for Xamarin.Mac AppKit.NSTableHeaderCell, AppKit (macOS UI framework).
using System;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSTableHeaderCell : NSTextFieldCell
    {
        public NSTableHeaderCell() { }
        public NSTableHeaderCell(string aString) : base(aString) { }
        protected internal NSTableHeaderCell(NativeHandle handle) : base(handle) { }
        public NSTableHeaderCell(NSCoder coder) { }
        public virtual void DrawSortIndicator(CGRect cellFrame, NSView controlView, bool ascending, nint priority) { }
    }
}
