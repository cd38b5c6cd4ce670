// Stands in for Xamarin.Mac AppKit.NSStatusItemLength, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSStatusItemLength : int
    {
        Variable = -1,
        Square = -2,
    }
}
