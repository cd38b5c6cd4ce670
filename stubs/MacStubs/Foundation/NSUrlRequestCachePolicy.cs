// Stands in for Xamarin.Mac Foundation.NSUrlRequestCachePolicy, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public enum NSUrlRequestCachePolicy : ulong
    {
        UseProtocolCachePolicy = 0,
        ReloadIgnoringLocalCacheData = 1,
        ReturnCacheDataElseLoad = 2,
        ReturnCacheDataDontLoad = 3,
        ReloadRevalidatingCacheData = 5,
    }
}
