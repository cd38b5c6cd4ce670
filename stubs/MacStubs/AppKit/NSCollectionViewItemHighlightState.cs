// Stands in for Xamarin.Mac AppKit.NSCollectionViewItemHighlightState, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSCollectionViewItemHighlightState : long
    {
        None = 0,
        ForSelection = 1,
        ForDeselection = 2,
        AsDropTarget = 3,
    }
}
