// Stands in for Xamarin.Mac AppKit.NSTableHeaderCell, AppKit (macOS UI framework).
using System;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSTableHeaderCell : NSTextFieldCell
    {
        public NSTableHeaderCell() { }
        public NSTableHeaderCell(string aString) : base(aString) { }
        protected internal NSTableHeaderCell(NativeHandle handle) : base(handle) { }
        public NSTableHeaderCell(NSCoder coder) { }
    }
}
