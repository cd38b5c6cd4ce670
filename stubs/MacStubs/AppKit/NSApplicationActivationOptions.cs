// Stands in for Xamarin.Mac AppKit.NSApplicationActivationOptions, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    [Flags]
    public enum NSApplicationActivationOptions : ulong
    {
        Default = 0,
        ActivateAllWindows = 1,
        ActivateIgnoringOtherWindows = 2,
    }
}
