// Stands in for Xamarin.Mac AppKit.NSTextFieldBezelStyle, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSTextFieldBezelStyle : ulong
    {
        Square = 0,
        Rounded = 1,
    }
}
