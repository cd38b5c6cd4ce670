// Stands in for Xamarin.Mac Foundation.NSSearchPathDomain, Foundation (macOS base framework).
using System;

namespace Foundation
{
    [Flags]
    public enum NSSearchPathDomain : ulong
    {
        None = 0,
        User = 1,
        Local = 2,
        Network = 4,
        System = 8,
    }
}
