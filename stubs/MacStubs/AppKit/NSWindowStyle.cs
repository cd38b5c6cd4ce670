// Stands in for Xamarin.Mac AppKit.NSWindowStyle, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    [Flags]
    public enum NSWindowStyle : ulong
    {
        Borderless = 0,
        Titled = 1,
        Closable = 2,
        Miniaturizable = 4,
        Resizable = 8,
        FullSizeContentView = 32768,
    }
}
