// Stands in for Xamarin.Mac AppKit.NSAlertStyle, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSAlertStyle : ulong
    {
        Warning = 0,
        Informational = 1,
        Critical = 2,
    }
}
