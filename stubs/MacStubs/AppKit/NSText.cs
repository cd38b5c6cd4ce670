// Stands in for Xamarin.Mac AppKit.NSText, AppKit (macOS UI framework).
using System;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSText : NSView
    {
        public NSText() { }
        public NSText(CGRect frameRect) : base(frameRect) { }
        protected internal NSText(NativeHandle handle) : base(handle) { }
        public virtual string Value { get; set; } = "";
        public virtual NSFont Font { get; set; }
        public virtual NSColor TextColor { get; set; }
        public virtual NSColor BackgroundColor { get; set; }
        public virtual bool DrawsBackground { get; set; } = true;
        public virtual bool Editable { get; set; } = true;
        public virtual bool Selectable { get; set; } = true;
        public virtual bool RichText { get; set; } = true;
        public virtual NSTextAlignment Alignment { get; set; }
        public virtual NSRange SelectedRange { get; set; }
        public virtual bool VerticallyResizable { get; set; } = true;
        public virtual bool HorizontallyResizable { get; set; }
        public virtual CGSize MaxSize { get; set; }
        public virtual CGSize MinSize { get; set; }
        public virtual void SelectAll(NSObject sender) => SelectedRange = new NSRange(0, Value.Length);
        public virtual void SizeToFit() { }
    }
}
