// Stands in for Xamarin.Mac AppKit.NSUserInterfaceLayoutOrientation, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSUserInterfaceLayoutOrientation : long
    {
        Horizontal = 0,
        Vertical = 1,
    }
}
