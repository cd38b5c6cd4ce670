// Stands in for Xamarin.Mac AppKit.NSMutableParagraphStyle, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public class NSMutableParagraphStyle : NSParagraphStyle
    {
        public NSMutableParagraphStyle() { }
    }
}
