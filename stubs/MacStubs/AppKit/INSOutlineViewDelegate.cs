// Stands in for Xamarin.Mac AppKit.INSOutlineViewDelegate, AppKit (macOS UI framework).
using System;
using ObjCRuntime;

namespace AppKit
{
    public interface INSOutlineViewDelegate : INativeObject
    {
    }
}
