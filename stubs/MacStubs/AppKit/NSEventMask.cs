// Stands in for Xamarin.Mac AppKit.NSEventMask, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    [Flags]
    public enum NSEventMask : ulong
    {
        LeftMouseDown = 2,
        LeftMouseUp = 4,
        RightMouseDown = 8,
        KeyDown = 1024,
        KeyUp = 2048,
        FlagsChanged = 4096,
    }
}
