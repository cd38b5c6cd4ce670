// Stands in for Xamarin.Mac AppKit.NSParagraphStyle, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSParagraphStyle : NSObject
    {
        public NSParagraphStyle() { }
        public static NSParagraphStyle Default => new NSParagraphStyle();
        /// <summary>
        /// These setters work here, but AppKit's NSParagraphStyle is immutable.
        /// </summary>
        public virtual NSTextAlignment Alignment { get; set; } = NSTextAlignment.Natural;
        public virtual NSLineBreakMode LineBreakMode { get; set; }
        public virtual nfloat LineSpacing { get; set; }
    }
}
