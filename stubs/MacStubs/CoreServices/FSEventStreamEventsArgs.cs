// Stands in for Xamarin.Mac CoreServices.FSEventStreamEventsArgs, CoreServices (macOS file events).
using System;

namespace CoreServices
{
    public class FSEventStreamEventsArgs : EventArgs
    {
        public FSEventStreamEventsArgs(FSEvent[] events) { Events = events; }
        public FSEvent[] Events { get; }
    }
}
