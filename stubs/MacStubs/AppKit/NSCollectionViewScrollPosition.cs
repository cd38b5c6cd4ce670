// Stands in for Xamarin.Mac AppKit.NSCollectionViewScrollPosition, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    [Flags]
    public enum NSCollectionViewScrollPosition : ulong
    {
        None = 0,
        Top = 1,
        CenteredVertically = 2,
        Bottom = 4,
    }
}
