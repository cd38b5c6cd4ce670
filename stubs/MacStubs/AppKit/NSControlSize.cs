// Stands in for Xamarin.Mac AppKit.NSControlSize, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSControlSize : ulong
    {
        Regular = 0,
        Small = 1,
        Mini = 2,
        Large = 3,
    }
}
