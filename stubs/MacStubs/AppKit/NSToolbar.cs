// Stands in for Xamarin.Mac AppKit.NSToolbar, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSToolbar : NSObject
    {
        public NSToolbar(string identifier) { Identifier = identifier; }
        public string Identifier { get; }
        public bool Visible { get; set; } = true;
    }
}
