// Stands in for Xamarin.Mac AppKit.NSImageView, AppKit (macOS UI framework).
using System;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSImageView : NSControl
    {
        public NSImageView() { }
        public NSImageView(CGRect frameRect) : base(frameRect) { }
        public NSImageView(NSCoder coder) : base(coder) { }
        protected NSImageView(NSObjectFlag t) : base(t) { }
        protected internal NSImageView(NativeHandle handle) : base(handle) { }
        public static NSImageView FromImage(NSImage image) => new NSImageView { Image = image };
        public virtual NSImage Image { get => Cell.Image; set => Cell.Image = value; }
        public virtual NSImageScale ImageScaling { get; set; }
        public virtual NSImageAlignment ImageAlignment { get; set; }
        public virtual NSImageFrameStyle ImageFrameStyle { get; set; }
        public virtual bool Animates { get; set; }
        public virtual bool Editable { get; set; }
        public virtual NSColor ContentTintColor { get; set; }
        public override CGSize IntrinsicContentSize => Image?.Size ?? CGSize.Empty;
    }
}
