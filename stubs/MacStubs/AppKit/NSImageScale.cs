// Stands in for Xamarin.Mac AppKit.NSImageScale, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSImageScale : ulong
    {
        ProportionallyDown = 0,
        AxesIndependently = 1,
        None = 2,
        ProportionallyUpOrDown = 3,
    }
}
