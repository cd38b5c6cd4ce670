// Stands in for Xamarin.Mac Foundation.NSKeyValueObservingOptions, Foundation (macOS base framework).
using System;

namespace Foundation
{
    [Flags]
    public enum NSKeyValueObservingOptions : ulong
    {
        New = 1,
        Old = 2,
        OldNew = 3,
        Initial = 4,
        Prior = 8,
    }
}
