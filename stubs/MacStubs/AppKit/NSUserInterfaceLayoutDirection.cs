// Stands in for Xamarin.Mac AppKit.NSUserInterfaceLayoutDirection, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSUserInterfaceLayoutDirection : long
    {
        LeftToRight = 0,
        RightToLeft = 1,
    }
}
