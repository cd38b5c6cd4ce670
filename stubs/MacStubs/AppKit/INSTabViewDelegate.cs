// Stands in for Xamarin.Mac AppKit.INSTabViewDelegate, AppKit (macOS UI framework).
using System;
using ObjCRuntime;

namespace AppKit
{
    public interface INSTabViewDelegate : INativeObject
    {
    }
}
