// Stands in for Xamarin.Mac AppKit.NSTitlePosition, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSTitlePosition : ulong
    {
        NoTitle = 0,
        AboveTop = 1,
        AtTop = 2,
        BelowTop = 3,
    }
}
