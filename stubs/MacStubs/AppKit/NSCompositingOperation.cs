// Stands in for Xamarin.Mac AppKit.NSCompositingOperation, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSCompositingOperation : ulong
    {
        Clear = 0,
        Copy = 1,
        SourceOver = 2,
        DestinationOut = 8,
    }
}
