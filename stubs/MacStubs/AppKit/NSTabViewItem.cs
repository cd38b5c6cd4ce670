// Stands in for Xamarin.Mac AppKit.NSTabViewItem, AppKit (macOS UI framework).
using System;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSTabViewItem : NSObject
    {
        public NSTabViewItem() { }
        public NSTabViewItem(NSObject identifier) { Identifier = identifier; }
        NSView _view;
        /// <summary>As in AppKit, an item made in code starts with an empty view of its own.</summary>
        public virtual NSView View { get => _view ?? ViewController?.View ?? (_view = new NSView()); set => _view = value; }
        public virtual NSViewController ViewController { get; set; }
        public virtual NSObject Identifier { get; set; }
        public virtual string Label { get; set; }
        public virtual string ToolTip { get; set; }
        public virtual NSImage Image { get; set; }
        public virtual NSColor Color { get; set; }
        public virtual NSTabView TabView { get; internal set; }
        protected internal NSTabViewItem(NativeHandle handle) { }
        public NSTabViewItem(NSCoder coder) { }
    }
}
