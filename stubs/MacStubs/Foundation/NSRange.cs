// Stands in for Xamarin.Mac Foundation.NSRange, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public struct NSRange
    {
        public nint Location;
        public nint Length;
        public NSRange(nint start, nint len) { Location = start; Length = len; }
        public override string ToString() => $"[Location={Location}, Length={Length}]";
    }
}
