// Stands in for Xamarin.Mac CoreServices.FSEvent, CoreServices (macOS file events).
using System;
using System.IO;

namespace CoreServices
{
    public struct FSEvent
    {
        public FSEvent(ulong id, string path, FSEventStreamEventFlags flags) { Id = id; Path = path; Flags = flags; }
        public ulong Id { get; }
        public string Path { get; }
        public FSEventStreamEventFlags Flags { get; }
        public override string ToString() => $"{Id} {Flags} {Path}";
    }
}
