// Stands in for Xamarin.Mac AppKit.NSLayoutConstraintOrientation, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSLayoutConstraintOrientation : long
    {
        Horizontal = 0,
        Vertical = 1,
    }
}
