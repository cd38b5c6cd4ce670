// Stands in for Xamarin.Mac AppKit.NSWindowLevel, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSWindowLevel : long
    {
        Normal = 0,
        Floating = 3,
        ModalPanel = 8,
        PopUpMenu = 101,
    }
}
