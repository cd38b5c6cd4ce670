// Stands in for Xamarin.Mac AppKit.INSComboBoxDataSource, AppKit (macOS UI framework).
using System;
using ObjCRuntime;

namespace AppKit
{
    public interface INSComboBoxDataSource : INativeObject
    {
    }
}
