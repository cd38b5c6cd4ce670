// Stands in for Xamarin.Mac AppKit.NSFocusRingType, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSFocusRingType : ulong
    {
        Default = 0,
        None = 1,
        Exterior = 2,
    }
}
