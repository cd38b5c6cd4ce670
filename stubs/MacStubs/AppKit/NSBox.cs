// Stands in for Xamarin.Mac AppKit.NSBox, AppKit (macOS UI framework).
using System;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSBox : NSView
    {
        public NSBox() { }
        public NSBox(CGRect frameRect) : base(frameRect) { }
        public NSBox(NSCoder coder) : base(coder) { }
        protected internal NSBox(NativeHandle handle) : base(handle) { }
        NSView _content;
        public virtual NSView ContentView { get => _content ??= AddContent(new NSView()); set { _content?.RemoveFromSuperview(); _content = AddContent(value); } }
        NSView AddContent(NSView v) { if (v != null) AddSubview(v); return v; }
        public virtual NSBoxType BoxType { get; set; }
        public virtual NSBorderType BorderType { get; set; }
        public virtual NSTitlePosition TitlePosition { get; set; } = NSTitlePosition.AtTop;
        public virtual string Title { get; set; } = "";
        public virtual NSFont TitleFont { get; set; }
        public virtual NSColor FillColor { get; set; }
        public virtual NSColor BorderColor { get; set; }
        public virtual nfloat BorderWidth { get; set; }
        public virtual nfloat CornerRadius { get; set; }
        public virtual CGSize ContentViewMargins { get; set; }
        public virtual bool Transparent { get; set; }
        public virtual void SizeToFit() { }
    }
}
