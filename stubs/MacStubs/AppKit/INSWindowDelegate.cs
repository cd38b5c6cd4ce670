// Stands in for Xamarin.Mac AppKit.INSWindowDelegate, AppKit (macOS UI framework).
using System;
using ObjCRuntime;

namespace AppKit
{
    public interface INSWindowDelegate : INativeObject
    {
    }
}
