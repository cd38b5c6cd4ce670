// Stands in for Xamarin.Mac AppKit.NSTableHeaderView, AppKit (macOS UI framework).
using System;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSTableHeaderView : NSView
    {
        public NSTableHeaderView() { }
        public NSTableHeaderView(CGRect frameRect) : base(frameRect) { }
        protected internal NSTableHeaderView(NativeHandle handle) : base(handle) { }
        public virtual NSTableView TableView { get; set; }
        public virtual nint GetColumn(CGPoint point) => -1;
        public virtual CGRect GetHeaderRect(nint column) => CGRect.Empty;
    }
}
