// Stands in for Xamarin.Mac AppKit.NSProgressIndicatorStyle, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSProgressIndicatorStyle : ulong
    {
        Bar = 0,
        Spinning = 1,
    }
}
