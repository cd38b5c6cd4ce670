// Stands in for Xamarin.Mac AppKit.NSWindowDelegate, AppKit (macOS UI framework).
using System;
using Foundation;
using CoreGraphics;

namespace AppKit
{
    public class NSWindowDelegate : NSObject, INSWindowDelegate
    {
        public virtual bool WindowShouldClose(NSObject sender) => true;
        public virtual void WillClose(NSNotification notification) { }
        public virtual void DidResize(NSNotification notification) { }
        public virtual void DidBecomeKey(NSNotification notification) { }
        public virtual void DidResignKey(NSNotification notification) { }
        public virtual void DidMiniaturize(NSNotification notification) { }
        public virtual void DidDeminiaturize(NSNotification notification) { }
        public virtual void DidMove(NSNotification notification) { }
        public virtual CGSize WillResize(NSWindow sender, CGSize toFrameSize) => toFrameSize;
    }
}
