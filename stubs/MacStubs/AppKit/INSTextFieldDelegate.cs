// Stands in for Xamarin.Mac AppKit.INSTextFieldDelegate, AppKit (macOS UI framework).
using System;
using ObjCRuntime;

namespace AppKit
{
    public interface INSTextFieldDelegate : INativeObject
    {
    }
}
