// Stands in for Xamarin.Mac AppKit.INSStackViewDelegate, AppKit (macOS UI framework).
using System;
using ObjCRuntime;

namespace AppKit
{
    public interface INSStackViewDelegate : INativeObject
    {
    }
}
