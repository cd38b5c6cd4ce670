// Stands in for Xamarin.Mac Foundation.NSStringEncoding, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public enum NSStringEncoding : ulong
    {
        ASCIIStringEncoding = 1,
        UTF8 = 4,
        Unicode = 10,
    }
}
