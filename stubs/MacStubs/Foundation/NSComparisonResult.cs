// Stands in for Xamarin.Mac Foundation.NSComparisonResult, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public enum NSComparisonResult : long
    {
        Ascending = -1,
        Same = 0,
        Descending = 1,
    }
}
