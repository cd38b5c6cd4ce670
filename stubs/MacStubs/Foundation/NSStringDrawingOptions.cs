// Stands in for Xamarin.Mac Foundation.NSStringDrawingOptions, Foundation (macOS base framework).
using System;

namespace Foundation
{
    [Flags]
    public enum NSStringDrawingOptions : ulong
    {
        UsesLineFragmentOrigin = 1UL << 0,
    }
}
