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
        public static NSEvent MouseEvent(NSEventType type, CGPoint location, NSEventModifierMask flags, double time, nint wNum, NSGraphicsContext context, nint eNum, nint cNum, float pressure) => new NSEvent { Type = type, LocationInWindow = location, ModifierFlags = flags, Timestamp = time, ClickCount = cNum };
        public static NSEvent KeyEvent(NSEventType type, CGPoint location, NSEventModifierMask flags, double time, nint wNum, NSGraphicsContext context, string keys, string ukeys, bool isARepeat, ushort code) => new NSEvent { Type = type, LocationInWindow = location, ModifierFlags = flags, Timestamp = time, Characters = keys, CharactersIgnoringModifiers = ukeys, KeyCode = code };
        public virtual NSEventType Type { get; private set; }
        public virtual CGPoint LocationInWindow { get; private set; }
        public virtual NSEventModifierMask ModifierFlags { get; private set; }
        public virtual double Timestamp { get; private set; }
        public virtual nint ClickCount { get; private set; } = 1;
        public virtual string Characters { get; private set; } = "";
        public virtual string CharactersIgnoringModifiers { get; private set; } = "";
        public virtual ushort KeyCode { get; private set; }
        public virtual NSWindow Window { get; set; }
        public virtual nfloat DeltaX { get; set; }
        public virtual nfloat DeltaY { get; set; }
        public virtual nfloat ScrollingDeltaX { get; set; }
        public virtual nfloat ScrollingDeltaY { get; set; }
        public virtual NSEventPhase Phase { get; set; }
        public virtual NSEventPhase MomentumPhase { get; set; }
        public virtual NSTrackingArea TrackingArea { get; set; }
        public virtual NSObject UserData { get; set; }
        public static CGPoint CurrentMouseLocation => CGPoint.Empty;
        public static NSEventModifierMask CurrentModifierFlags => 0;
        static readonly List<NSObject> Monitors = new List<NSObject>();
        public static NSObject AddLocalMonitorForEventsMatchingMask(NSEventMask mask, LocalEventHandler handler) { var m = new NSObject(); lock (Monitors) Monitors.Add(m); return m; }
        public static NSObject AddGlobalMonitorForEventsMatchingMask(NSEventMask mask, GlobalEventHandler handler) { var m = new NSObject(); lock (Monitors) Monitors.Add(m); return m; }
        public static void RemoveMonitor(NSObject eventMonitor) { lock (Monitors) Monitors.Remove(eventMonitor); }
    }
}
