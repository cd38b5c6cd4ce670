// Stands in for Xamarin.Mac Foundation.NSRunLoop, Foundation (macOS base framework): the main run loop only, whose work NSApplication.Run drains.
using System;

namespace Foundation
{
    public class NSRunLoop : NSObject
    {
        public static NSRunLoop Main { get; } = new NSRunLoop();
        /// <summary>Schedules the timer; its ticks run on the main thread. An invalidated timer stays off.</summary>
        public void AddTimer(NSTimer timer, NSRunLoopMode forMode) => timer?.Schedule();
    }
}
