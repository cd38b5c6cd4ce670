// Stands in for Xamarin.Mac AppKit.NSMatrixMode, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSMatrixMode : ulong
    {
        Radio = 0,
        Highlight = 1,
        List = 2,
        Track = 3,
    }
}
