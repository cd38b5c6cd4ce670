// Stands in for Xamarin.Mac CoreServices.FSEventStreamCreateFlags, CoreServices (macOS file events).
using System;

namespace CoreServices
{
    [Flags]
    public enum FSEventStreamCreateFlags : uint
    {
        None = 0,
        UseCFTypes = 1,
        NoDefer = 2,
        WatchRoot = 4,
        IgnoreSelf = 8,
        FileEvents = 16,
    }
}
