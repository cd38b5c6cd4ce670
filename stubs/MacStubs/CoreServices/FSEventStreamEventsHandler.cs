// Stands in for Xamarin.Mac CoreServices.FSEventStreamEventsHandler, CoreServices (macOS file events).
using System;

namespace CoreServices
{
    public delegate void FSEventStreamEventsHandler(object sender, FSEventStreamEventsArgs args);
}
