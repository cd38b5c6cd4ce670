// Stands in for Xamarin.Mac AppKit.NSWindowDelegate, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSWindowDelegate : NSObject, INSWindowDelegate
    {
        public virtual bool WindowShouldClose(NSObject sender) => true;
        public virtual void WillClose(NSNotification notification) { }
    }
}
