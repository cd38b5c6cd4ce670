// Stands in for Xamarin.Mac AppKit.NSEventModifierMask, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    [Flags]
    public enum NSEventModifierMask : ulong
    {
        AlphaShiftKeyMask = 65536,
        ShiftKeyMask = 131072,
        ControlKeyMask = 262144,
        AlternateKeyMask = 524288,
        CommandKeyMask = 1048576,
        DeviceIndependentModifierFlagsMask = 4294901760,
    }
}
