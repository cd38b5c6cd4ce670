// Stands in for Xamarin.Mac Foundation.NSProcessInfo, Foundation (macOS base framework): answers from this process and machine; the OS version is the macOS this stand-in plays (11.0, Big Sur, the newest release the app tells apart).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    public class NSProcessInfo : NSObject
    {
        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();
        public string[] Arguments => System.Environment.GetCommandLineArgs();
        public NSDictionary Environment => new NSDictionary(System.Environment.GetEnvironmentVariables().Cast<DictionaryEntry>().Select(e => new KeyValuePair<NSObject, NSObject>(new NSString((string)e.Key), new NSString((string)e.Value))));
        public int ProcessIdentifier => System.Environment.ProcessId;
        public string ProcessName => System.Diagnostics.Process.GetCurrentProcess().ProcessName;
        public ulong PhysicalMemory => (ulong)GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
        public nint ProcessorCount => System.Environment.ProcessorCount;
        public NSOperatingSystemVersion OperatingSystemVersion => new NSOperatingSystemVersion(11, 0, 0);
    }
}
