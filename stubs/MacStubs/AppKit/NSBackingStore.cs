// Stands in for Xamarin.Mac AppKit.NSBackingStore, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSBackingStore : ulong
    {
        Retained = 0,
        Nonretained = 1,
        Buffered = 2,
    }
}
