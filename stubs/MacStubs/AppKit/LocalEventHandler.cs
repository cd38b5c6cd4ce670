// Stands in for Xamarin.Mac AppKit.LocalEventHandler, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public delegate NSEvent LocalEventHandler(NSEvent theEvent);
}
