// Stands in for Xamarin.Mac AppKit.NSPopoverBehavior, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSPopoverBehavior : long
    {
        ApplicationDefined = 0,
        Transient = 1,
        Semitransient = 2,
    }
}
