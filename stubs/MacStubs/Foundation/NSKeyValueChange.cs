// Stands in for Xamarin.Mac Foundation.NSKeyValueChange, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public enum NSKeyValueChange : ulong
    {
        Setting = 1,
        Insertion = 2,
        Removal = 3,
        Replacement = 4,
    }
}
