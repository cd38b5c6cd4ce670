// Stands in for Xamarin.Mac AppKit.NSSpellingState, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSSpellingState : long
    {
        None = 0,
        Spelling = 1,
        Grammar = 2,
    }
}
