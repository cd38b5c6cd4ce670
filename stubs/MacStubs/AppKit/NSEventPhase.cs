// Stands in for Xamarin.Mac AppKit.NSEventPhase, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    [Flags]
    public enum NSEventPhase : ulong
    {
        None = 0,
        Began = 1,
        Stationary = 2,
        Changed = 4,
        Ended = 8,
        Cancelled = 16,
        MayBegin = 32,
    }
}
