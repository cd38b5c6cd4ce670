// Stands in for Xamarin.Mac AppKit.INSOutlineViewDataSource, AppKit (macOS UI framework).
using System;
using ObjCRuntime;

namespace AppKit
{
    public interface INSOutlineViewDataSource : INativeObject
    {
    }
}
