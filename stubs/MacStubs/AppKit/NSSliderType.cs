// Stands in for Xamarin.Mac AppKit.NSSliderType, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSSliderType : ulong
    {
        Linear = 0,
        Circular = 1,
    }
}
