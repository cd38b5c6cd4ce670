// Stands in for Xamarin.Mac AppKit.NSSegmentSwitchTracking, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSSegmentSwitchTracking : ulong
    {
        SelectOne = 0,
        SelectAny = 1,
        Momentary = 2,
    }
}
