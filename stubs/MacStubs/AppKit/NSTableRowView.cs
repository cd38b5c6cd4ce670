// Stands in for Xamarin.Mac AppKit.NSTableRowView, AppKit (macOS UI framework).
using System;
using System.Linq;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSTableRowView : NSView
    {
        public NSTableRowView() { }
        public NSTableRowView(CGRect frameRect) : base(frameRect) { }
        protected internal NSTableRowView(NativeHandle handle) : base(handle) { }
        public NSTableRowView(NSCoder coder) : base(coder) { }
        public virtual bool Selected { get; set; }
        public virtual bool Emphasized { get; set; }
        public virtual bool GroupRowStyle { get; set; }
        public virtual NSColor BackgroundColor { get; set; }
        public virtual NSTableViewSelectionHighlightStyle SelectionHighlightStyle { get; set; }
        public virtual NSBackgroundStyle InteriorBackgroundStyle => Selected ? NSBackgroundStyle.Emphasized : NSBackgroundStyle.Normal;
        public virtual void DrawSelection(CGRect dirtyRect) { }
        public virtual void DrawBackground(CGRect dirtyRect) { }
        public virtual void DrawSeparator(CGRect dirtyRect) { }
        public virtual nint NumberOfColumns => 1;
        public virtual NSView ViewAtColumn(nint column) => Subviews.ElementAtOrDefault((int)column);
        public virtual void PrepareForReuse() { }
    }
}
