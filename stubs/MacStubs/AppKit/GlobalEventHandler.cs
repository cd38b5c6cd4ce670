// Stands in for Xamarin.Mac AppKit.GlobalEventHandler, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public delegate void GlobalEventHandler(NSEvent theEvent);
}
