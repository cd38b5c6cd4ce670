// Stands in for Xamarin.Mac AppKit.NSCellStateValue, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSCellStateValue : long
    {
        Mixed = -1,
        Off = 0,
        On = 1,
    }
}
