// Stands in for Xamarin.Mac AppKit.NSStatusBarButton, AppKit (macOS UI framework): a click opens its status item's menu, if it has one, instead of sending the action.
using System;

namespace AppKit
{
    public class NSStatusBarButton : NSButton
    {
        public NSStatusBarButton() { }
        internal NSStatusItem Item { get; set; }
        public override void PerformClick(Foundation.NSObject sender)
        {
            if (Item?.Menu is { } menu) { if (Enabled) menu.PopUpMenu(null, CoreGraphics.CGPoint.Empty, this); }
            else base.PerformClick(sender);
        }
    }
}
