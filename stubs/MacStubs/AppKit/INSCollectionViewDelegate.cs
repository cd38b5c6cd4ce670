// Stands in for Xamarin.Mac AppKit.INSCollectionViewDelegate, AppKit (macOS UI framework).
using System;
using ObjCRuntime;

namespace AppKit
{
    public interface INSCollectionViewDelegate : INativeObject
    {
    }
}
