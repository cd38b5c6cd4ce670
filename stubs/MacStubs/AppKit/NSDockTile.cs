// Stands in for Xamarin.Mac AppKit.NSDockTile, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSDockTile : NSObject
    {
        public string BadgeLabel { get; set; }
        public NSView ContentView { get; set; }
        public void Display() { }
    }
}
