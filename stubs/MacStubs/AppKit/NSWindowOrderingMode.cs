// Stands in for Xamarin.Mac AppKit.NSWindowOrderingMode, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSWindowOrderingMode : long
    {
        Below = -1,
        Out = 0,
        Above = 1,
    }
}
