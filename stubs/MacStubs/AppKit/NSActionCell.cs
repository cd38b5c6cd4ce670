// Stands in for Xamarin.Mac AppKit.NSActionCell, AppKit (macOS UI framework).
using System;
using ObjCRuntime;

namespace AppKit
{
    public class NSActionCell : NSCell
    {
        public NSActionCell() { }
        public NSActionCell(string aString) : base(aString) { }
        protected internal NSActionCell(NativeHandle handle) : base(handle) { }
    }
}
