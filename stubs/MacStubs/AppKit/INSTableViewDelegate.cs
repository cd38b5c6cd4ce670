// Stands in for Xamarin.Mac AppKit.INSTableViewDelegate, AppKit (macOS UI framework).
using System;
using ObjCRuntime;

namespace AppKit
{
    public interface INSTableViewDelegate : INativeObject
    {
    }
}
