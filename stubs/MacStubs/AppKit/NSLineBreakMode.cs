// Stands in for Xamarin.Mac AppKit.NSLineBreakMode, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSLineBreakMode : ulong
    {
        ByWordWrapping = 0,
        CharWrapping = 1,
        Clipping = 2,
        TruncatingHead = 3,
        TruncatingTail = 4,
        TruncatingMiddle = 5,
        WordWrapping,
    }
}
