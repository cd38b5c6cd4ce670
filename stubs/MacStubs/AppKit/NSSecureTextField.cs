// Stands in for Xamarin.Mac AppKit.NSSecureTextField, AppKit (macOS UI framework).
using System;
using CoreGraphics;

namespace AppKit
{
    public class NSSecureTextField : NSTextField
    {
        public NSSecureTextField() { }
        public NSSecureTextField(CGRect frameRect) : base(frameRect) { }
    }
}
