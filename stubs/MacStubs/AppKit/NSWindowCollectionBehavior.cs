// Stands in for Xamarin.Mac AppKit.NSWindowCollectionBehavior, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    [Flags]
    public enum NSWindowCollectionBehavior : ulong
    {
        Default = 0,
        CanJoinAllSpaces = 1,
        MoveToActiveSpace = 2,
    }
}
