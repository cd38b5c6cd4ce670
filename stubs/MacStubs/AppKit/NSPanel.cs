// Stands in for Xamarin.Mac AppKit.NSPanel, AppKit (macOS UI framework).
using System;
using CoreGraphics;

namespace AppKit
{
    public class NSPanel : NSWindow
    {
        public NSPanel() { }
        public NSPanel(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation) : base(contentRect, aStyle, bufferingType, deferCreation) { }
        public virtual bool FloatingPanel { get; set; }
        public virtual bool BecomesKeyOnlyIfNeeded { get; set; }
        public virtual bool WorksWhenModal { get; set; }
    }
}
