// Stands in for Xamarin.Mac AppKit.INSSplitViewDelegate, AppKit (macOS UI framework).
using System;
using ObjCRuntime;

namespace AppKit
{
    public interface INSSplitViewDelegate : INativeObject
    {
    }
}
