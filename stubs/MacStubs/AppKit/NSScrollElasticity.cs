// Stands in for Xamarin.Mac AppKit.NSScrollElasticity, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSScrollElasticity : long
    {
        Automatic = 0,
        None = 1,
        Allowed = 2,
    }
}
