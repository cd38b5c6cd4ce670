// Stands in for Xamarin.Mac AppKit.NSTrackingArea, AppKit (macOS UI framework).
using System;
using Foundation;
using CoreGraphics;

namespace AppKit
{
    public class NSTrackingArea : NSObject
    {
        public NSTrackingArea(CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo) { Rect = rect; Options = options; Owner = owner; UserInfo = userInfo; }
        public virtual CGRect Rect { get; }
        public virtual NSTrackingAreaOptions Options { get; }
        public virtual NSObject Owner { get; }
        public virtual NSDictionary UserInfo { get; }
    }
}
