// Stands in for Xamarin.Mac AppKit.NSTextAlignment, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSTextAlignment : ulong
    {
        Left = 0,
        Right = 1,
        Center = 2,
        Justified = 3,
        Natural = 4,
    }
}
