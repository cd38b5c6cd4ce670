// Stands in for Xamarin.Mac AppKit.NSClipView, AppKit (macOS UI framework).
using System;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSClipView : NSView
    {
        public NSClipView() { }
        public NSClipView(CGRect frameRect) : base(frameRect) { }
        protected internal NSClipView(NativeHandle handle) : base(handle) { }
        NSView _document;
        public virtual NSView DocumentView { get => _document; set { _document?.RemoveFromSuperview(); _document = value; if (value != null) AddSubview(value); } }
        public virtual bool DrawsBackground { get; set; }
        public virtual NSColor BackgroundColor { get; set; }
        public virtual CGRect DocumentVisibleRect => Bounds;
        public virtual CGPoint ConstrainScrollPoint(CGPoint newOrigin) => newOrigin;
        public virtual CGRect ConstrainBoundsRect(CGRect proposedBounds) => proposedBounds;
        public override bool IsFlipped => true;
        public virtual void ScrollToPoint(CGPoint newOrigin) => Bounds = new CGRect(newOrigin, Bounds.Size);
        public virtual bool CopiesOnScroll { get; set; } = true;
    }
}
