// Stands in for Xamarin.Mac AppKit.NSLigatureType, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSLigatureType : long
    {
        None = 0,
        Default = 1,
        All = 2,
    }
}
