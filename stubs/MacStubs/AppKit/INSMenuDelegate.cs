// Stands in for Xamarin.Mac AppKit.INSMenuDelegate, AppKit (macOS UI framework).
using System;
using ObjCRuntime;

namespace AppKit
{
    public interface INSMenuDelegate : INativeObject
    {
    }
}
