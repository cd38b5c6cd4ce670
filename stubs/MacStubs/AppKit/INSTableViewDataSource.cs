// Stands in for Xamarin.Mac AppKit.INSTableViewDataSource, AppKit (macOS UI framework).
using System;
using ObjCRuntime;

namespace AppKit
{
    public interface INSTableViewDataSource : INativeObject
    {
    }
}
