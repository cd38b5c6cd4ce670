// Stands in for Xamarin.Mac AppKit.NSLayoutPriority, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSLayoutPriority : int
    {
        Required = 1000,
        DefaultHigh = 750,
        DragThatCanResizeWindow = 510,
        WindowSizeStayPut = 500,
        DragThatCannotResizeWindow = 490,
        DefaultLow = 250,
        FittingSizeCompression = 50,
    }
}
