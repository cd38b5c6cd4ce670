// Stands in for Xamarin.Mac AppKit.NSTableCellView, AppKit (macOS UI framework).
using System;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSTableCellView : NSView
    {
        public NSTableCellView() { }
        public NSTableCellView(CGRect frameRect) : base(frameRect) { }
        protected internal NSTableCellView(NativeHandle handle) : base(handle) { }
        public NSTableCellView(NSCoder coder) : base(coder) { }
        public virtual NSTextField TextField { get; set; }
        public virtual NSImageView ImageView { get; set; }
        public virtual NSObject ObjectValue { get; set; }
        public virtual NSBackgroundStyle BackgroundStyle { get; set; }
    }
}
