// Stands in for Xamarin.Mac AppKit.INSCollectionViewDataSource, AppKit (macOS UI framework).
using System;
using ObjCRuntime;

namespace AppKit
{
    public interface INSCollectionViewDataSource : INativeObject
    {
    }
}
