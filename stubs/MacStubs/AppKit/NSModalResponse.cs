// Stands in for Xamarin.Mac AppKit.NSModalResponse, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSModalResponse : long
    {
        OK = 1,
        Cancel = 0,
        Stop = -1000,
        Abort = -1001,
        Continue = -1002,
    }
}
