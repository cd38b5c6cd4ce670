// Stands in for Xamarin.Mac AppKit.NSEvent, AppKit (macOS UI framework): an event a caller makes up (no input arrives here); monitors are kept and never called.
using System;
using System.Collections.Generic;
using Foundation;
using CoreGraphics;

namespace AppKit
{
    public class NSEvent : NSObject
    {
        public NSEvent() { }
        public virtual NSEventType Type { get; private set; }
        public virtual CGPoint LocationInWindow { get; private set; }
        public virtual double Timestamp { get; private set; }
        public virtual string Characters { get; private set; } = "";
        public virtual NSWindow Window { get; set; }
        public virtual nfloat ScrollingDeltaX { get; set; }
        public virtual nfloat ScrollingDeltaY { get; set; }
        public virtual NSEventPhase Phase { get; set; }
        public virtual NSTrackingArea TrackingArea { get; set; }
        static readonly List<NSObject> Monitors = new List<NSObject>();
        /// <summary>
        /// The handler is ignored and never called in this stub, unlike AppKit, which calls it for
        /// each matching local event.
        /// </summary>
        public static NSObject AddLocalMonitorForEventsMatchingMask(NSEventMask mask, LocalEventHandler handler) { var m = new NSObject(); lock (Monitors) Monitors.Add(m); return m; }
        public static NSObject AddGlobalMonitorForEventsMatchingMask(NSEventMask mask, GlobalEventHandler handler) { var m = new NSObject(); lock (Monitors) Monitors.Add(m); return m; }
        public static void RemoveMonitor(NSObject eventMonitor) { lock (Monitors) Monitors.Remove(eventMonitor); }
    }
}
