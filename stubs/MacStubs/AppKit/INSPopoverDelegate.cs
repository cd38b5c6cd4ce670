// Stands in for Xamarin.Mac AppKit.INSPopoverDelegate, AppKit (macOS UI framework).
using System;
using ObjCRuntime;

namespace AppKit
{
    public interface INSPopoverDelegate : INativeObject
    {
    }
}
