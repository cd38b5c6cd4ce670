// Stands in for Xamarin.Mac AppKit.NSButtonType, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSButtonType : ulong
    {
        MomentaryLightButton = 0,
        PushOnPushOff = 1,
        Toggle = 2,
        Switch = 3,
        Radio = 4,
        MomentaryChange = 5,
        OnOff = 6,
        MomentaryPushIn = 7,
    }
}
