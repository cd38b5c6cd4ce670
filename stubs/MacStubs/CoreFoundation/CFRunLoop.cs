// Stands in for Xamarin.Mac CoreFoundation.CFRunLoop, CoreFoundation (macOS): the main run loop only, whose work NSApplication.Run drains.
using System;
using Foundation;

namespace CoreFoundation
{
    public class CFRunLoop
    {
        public static CFRunLoop Main { get; } = new CFRunLoop();
        public static CFRunLoop Current => Main;
        public static readonly NSString ModeDefault = new NSString("kCFRunLoopDefaultMode");
        public static readonly NSString ModeCommon = new NSString("kCFRunLoopCommonModes");
        public void Run() { }
        public void Stop() { }
    }
}
