// Stands in for Xamarin.Mac Foundation.NSObjectFlag, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public class NSObjectFlag
    {
        public static readonly NSObjectFlag Empty = new NSObjectFlag();
        NSObjectFlag() { }
    }
}
