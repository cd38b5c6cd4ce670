// Stands in for Xamarin.Mac AppKit.NSStatusBarButton, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public class NSStatusBarButton : NSButton
    {
        public NSStatusBarButton() { }
        public virtual bool AppearsDisabled { get; set; }
    }
}
