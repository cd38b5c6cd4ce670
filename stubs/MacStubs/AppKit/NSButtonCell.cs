// Stands in for Xamarin.Mac AppKit.NSButtonCell, AppKit (macOS UI framework).
using System;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSButtonCell : NSActionCell
    {
        public NSButtonCell() { }
        public NSButtonCell(string title) : base(title) { }
        protected internal NSButtonCell(NativeHandle handle) : base(handle) { }
        public NSButtonCell(NSCoder coder) { }
        public virtual NSBezelStyle BezelStyle { get; set; }
        public virtual NSCellImagePosition ImagePosition { get; set; }
        public virtual NSImageScale ImageScaling { get; set; }
        public virtual NSColor BackgroundColor { get; set; }
        public virtual bool ImageDimsWhenDisabled { get; set; }
        public virtual NSImage AlternateImage { get; set; }
        public virtual string AlternateTitle { get; set; }
        public virtual void SetButtonType(NSButtonType type) => ButtonType = type;
        internal NSButtonType ButtonType { get; set; }
        public virtual CGRect DrawTitle(NSAttributedString title, CGRect frame, NSView controlView) => frame;
        public virtual void DrawImage(NSImage image, CGRect frame, NSView controlView) { }
        public virtual void DrawBezelWithFrame(CGRect frame, NSView controlView) { }
        public event EventHandler Activated;
        internal void RaiseActivated() => Activated?.Invoke(this, EventArgs.Empty);
    }
}
