// Stands in for Xamarin.Mac AppKit.INSApplicationDelegate, AppKit (macOS UI framework).
using System;
using ObjCRuntime;

namespace AppKit
{
    public interface INSApplicationDelegate : INativeObject
    {
    }
}
