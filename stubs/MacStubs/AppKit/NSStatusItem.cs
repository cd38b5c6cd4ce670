// Stands in for Xamarin.Mac AppKit.NSStatusItem, AppKit (macOS UI framework): its button in a status bar window; clicked, it opens the item's menu when it has one, else sends its action.
using System;
using Foundation;

namespace AppKit
{
    public class NSStatusItem : NSObject
    {
        /// <summary>As in AppKit, the item's button sits in a status bar window.</summary>
        internal NSStatusItem() { Button.Item = this; new NSWindow { ContentView = Button }; }
        public virtual nfloat Length { get; set; }
        public virtual NSStatusBarButton Button { get; } = new NSStatusBarButton();
        public virtual NSMenu Menu { get; set; }
        public virtual bool Visible { get; set; } = true;
        public virtual string Title { get => Button.Title; set => Button.Title = value; }
        public virtual NSImage Image { get => Button.Image; set => Button.Image = value; }
        public virtual string ToolTip { get => Button.ToolTip; set => Button.ToolTip = value; }
        public virtual NSView View { get; set; }
    }
}
