// Stands in for Xamarin.Mac AppKit.NSBoxType, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSBoxType : ulong
    {
        NSBoxPrimary = 0,
        NSBoxSeparator = 2,
        NSBoxCustom = 4,
        Primary = 0,
        Separator = 2,
        Custom = 4,
    }
}
