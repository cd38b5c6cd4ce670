// Stands in for Xamarin.Mac AppKit.NSApplicationActivationPolicy, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSApplicationActivationPolicy : long
    {
        Regular = 0,
        Accessory = 1,
        Prohibited = 2,
    }
}
