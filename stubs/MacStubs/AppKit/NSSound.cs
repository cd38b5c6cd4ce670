// Stands in for Xamarin.Mac AppKit.NSSound, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSSound : NSObject
    {
        public NSSound(string path, bool byRef) { }
        public virtual bool Play() => true;
    }
}
