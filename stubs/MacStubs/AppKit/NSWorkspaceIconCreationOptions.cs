// Stands in for Xamarin.Mac AppKit.NSWorkspaceIconCreationOptions, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    [Flags]
    public enum NSWorkspaceIconCreationOptions : ulong
    {
        NSExcludeQuickDrawElements = 2,
        NSExclude10_4Elements = 4,
    }
}
