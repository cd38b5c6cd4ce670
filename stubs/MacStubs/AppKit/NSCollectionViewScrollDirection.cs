// Stands in for Xamarin.Mac AppKit.NSCollectionViewScrollDirection, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSCollectionViewScrollDirection : long
    {
        Vertical = 0,
        Horizontal = 1,
    }
}
