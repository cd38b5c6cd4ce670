// Stands in for Xamarin.Mac AppKit.NSClickGestureRecognizer, AppKit (macOS UI framework).
using System;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSClickGestureRecognizer : NSGestureRecognizer
    {
        public NSClickGestureRecognizer() { }
        public NSClickGestureRecognizer(NSObject target, Selector action) : base(target, action) { }
        public NSClickGestureRecognizer(Action action) : base(action) { }
        public virtual nint NumberOfClicksRequired { get; set; } = 1;
        public virtual nuint ButtonMask { get; set; } = 1;
    }
}
