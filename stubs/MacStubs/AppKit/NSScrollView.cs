// Stands in for Xamarin.Mac AppKit.NSScrollView, AppKit (macOS UI framework).
using System;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSScrollView : NSView
    {
        public NSScrollView() { ContentView = new NSClipView(); }
        public NSScrollView(CGRect frameRect) : base(frameRect) { ContentView = new NSClipView(); }
        public NSScrollView(NSCoder coder) : base(coder) { ContentView = new NSClipView(); }
        protected internal NSScrollView(NativeHandle handle) : base(handle) { ContentView = new NSClipView(); }
        NSClipView _clip;
        public virtual NSClipView ContentView { get => _clip; set { _clip?.RemoveFromSuperview(); _clip = value; if (value != null) AddSubview(value); } }
        public virtual NSView DocumentView { get => _clip?.DocumentView; set => _clip.DocumentView = value; }
        public virtual CGRect DocumentVisibleRect => _clip?.Bounds ?? CGRect.Empty;
        public virtual CGSize ContentSize => Frame.Size;
        public virtual bool HasVerticalScroller { get; set; }
        public virtual bool HasHorizontalScroller { get; set; }
        public virtual bool AutohidesScrollers { get; set; }
        public virtual NSScrollerStyle ScrollerStyle { get; set; }
        public virtual NSScrollElasticity VerticalScrollElasticity { get; set; }
        public virtual NSScrollElasticity HorizontalScrollElasticity { get; set; }
        public virtual NSBorderType BorderType { get; set; }
        public virtual bool DrawsBackground { get; set; } = true;
        public virtual NSColor BackgroundColor { get; set; }
        public virtual bool AutomaticallyAdjustsContentInsets { get; set; } = true;
        public virtual NSEdgeInsets ContentInsets { get; set; }
        public virtual NSEdgeInsets ScrollerInsets { get; set; }
        public virtual nfloat VerticalLineScroll { get; set; }
        public virtual nfloat VerticalPageScroll { get; set; }
        public virtual NSScroller VerticalScroller { get; set; } = new NSScroller();
        public virtual NSScroller HorizontalScroller { get; set; } = new NSScroller();
        public virtual void FlashScrollers() { }
        public virtual void ReflectScrolledClipView(NSClipView cView) { }
    }
}
