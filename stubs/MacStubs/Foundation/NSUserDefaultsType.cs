// Stands in for Xamarin.Mac Foundation.NSUserDefaultsType, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public enum NSUserDefaultsType
    {
        UserName,
        SuiteName,
    }
}
