// Stands in for Xamarin.Mac Foundation.NSAppleEventManager, Foundation (macOS base framework): keeps the handlers set and the current event (none: no Apple events reach this machine).
using System;
using System.Collections.Generic;
using ObjCRuntime;

namespace Foundation
{
    public class NSAppleEventManager : NSObject
    {
        readonly Dictionary<(AEEventClass, AEEventID), (NSObject, Selector)> _handlers = new Dictionary<(AEEventClass, AEEventID), (NSObject, Selector)>();
        public static NSAppleEventManager SharedAppleEventManager { get; } = new NSAppleEventManager();
        public NSAppleEventDescriptor CurrentAppleEvent { get; internal set; }
        public NSAppleEventDescriptor CurrentReplyAppleEvent { get; internal set; }
        public void SetEventHandler(NSObject handler, Selector handleEventSelector, AEEventClass eventClass, AEEventID eventID) { lock (_handlers) _handlers[(eventClass, eventID)] = (handler, handleEventSelector); }
        public void RemoveEventHandler(AEEventClass eventClass, AEEventID eventID) { lock (_handlers) _handlers.Remove((eventClass, eventID)); }
        /// <summary>Hands an event to the handler set for its class and id, as the system would; false when none is set.</summary>
        public bool DispatchRawAppleEvent(NSAppleEventDescriptor theEvent, AEEventClass eventClass, AEEventID eventID)
        {
            (NSObject, Selector) handler;
            lock (_handlers) if (!_handlers.TryGetValue((eventClass, eventID), out handler)) return false;
            CurrentAppleEvent = theEvent;
            try { return handler.Item2.TryInvoke(handler.Item1, theEvent, new NSAppleEventDescriptor()); }
            finally { CurrentAppleEvent = null; }
        }
    }
}
