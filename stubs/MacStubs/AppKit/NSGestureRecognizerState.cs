// Stands in for Xamarin.Mac AppKit.NSGestureRecognizerState, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSGestureRecognizerState : long
    {
        Possible = 0,
        Began = 1,
        Changed = 2,
        Ended = 3,
        Cancelled = 4,
        Failed = 5,
    }
}
