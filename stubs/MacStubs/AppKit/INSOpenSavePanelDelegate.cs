// Stands in for Xamarin.Mac AppKit.INSOpenSavePanelDelegate, AppKit (macOS UI framework).
using System;
using ObjCRuntime;

namespace AppKit
{
    public interface INSOpenSavePanelDelegate : INativeObject
    {
    }
}
