// Stands in for Xamarin.Mac AppKit.NSRequestUserAttentionType, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSRequestUserAttentionType : ulong
    {
        CriticalRequest = 0,
        InformationalRequest = 10,
    }
}
