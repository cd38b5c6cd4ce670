// Stands in for Xamarin.Mac AppKit.NSCursor, AppKit (macOS UI framework): the current cursor is kept; nothing shows.
using System;
using Foundation;
using CoreGraphics;

namespace AppKit
{
    public class NSCursor : NSObject
    {
        NSCursor(string name) { _name = name; }
        public NSCursor(NSImage newImage, CGPoint aPoint) { _name = newImage?.Name; }
        readonly string _name;
        public static NSCursor ArrowCursor { get; } = new NSCursor("arrow");
        public static NSCursor PointingHandCursor { get; } = new NSCursor("pointingHand");
        public static NSCursor IBeamCursor { get; } = new NSCursor("iBeam");
        public static NSCursor ResizeLeftRightCursor { get; } = new NSCursor("resizeLeftRight");
        public static NSCursor CurrentCursor { get; private set; } = ArrowCursor;
        public virtual void Set() => CurrentCursor = this;
        public virtual void Push() => CurrentCursor = this;
        public virtual void Pop() => CurrentCursor = ArrowCursor;
        public static void Hide() { }
        public static void Unhide() { }
        public override string ToString() => _name;
    }
}
