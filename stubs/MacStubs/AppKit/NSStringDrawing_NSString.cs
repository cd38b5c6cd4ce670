// Stands in for Xamarin.Mac AppKit.NSStringDrawing_NSString, AppKit (macOS UI framework).
using System;
using Foundation;
using CoreGraphics;

namespace AppKit
{
    public static class NSStringDrawing_NSString
    {
        public static CGSize StringSize(this NSString This, NSStringAttributes attributes) => NSStringDrawing.Measure(This?.ToString(), attributes?.Font);
        public static CGSize StringSize(this NSString This, NSDictionary attributes) => NSStringDrawing.Measure(This?.ToString(), new NSStringAttributes(attributes).Font);
        public static void DrawAtPoint(this NSString This, CGPoint point, NSStringAttributes attributes) { }
        public static void DrawInRect(this NSString This, CGRect rect, NSStringAttributes attributes) { }
        /// <summary>
        /// Ignores size and options, so the text is never wrapped to the given width as AppKit can.
        /// </summary>
        public static CGRect BoundingRectWithSize(this NSString This, CGSize size, NSStringDrawingOptions options, NSStringAttributes attributes) => new CGRect(CGPoint.Empty, StringSize(This, attributes));
    }
}
