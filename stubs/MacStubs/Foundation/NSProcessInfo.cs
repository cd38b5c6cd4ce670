// Stands in for Xamarin.Mac Foundation.NSProcessInfo, Foundation (macOS base framework): answers from this process and machine.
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
        public string HostName => System.Environment.MachineName;
        public string OperatingSystemVersionString => System.Environment.OSVersion.VersionString;
        public NSOperatingSystemVersion OperatingSystemVersion => new NSOperatingSystemVersion(System.Environment.OSVersion.Version.Major, System.Environment.OSVersion.Version.Minor, Math.Max(0, System.Environment.OSVersion.Version.Build));
        public bool IsOperatingSystemAtLeastVersion(NSOperatingSystemVersion version) => true;
        public ulong PhysicalMemory => (ulong)GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
        public nint ProcessorCount => System.Environment.ProcessorCount;
        public double SystemUptime => System.Environment.TickCount64 / 1000.0;
        public string GloballyUniqueString => Guid.NewGuid().ToString().ToUpperInvariant();
        public NSObject BeginActivity(NSActivityOptions options, string reason) => new NSObject();
        public void EndActivity(NSObject activity) { }
        public void DisableAutomaticTermination(string reason) { }
        public void EnableAutomaticTermination(string reason) { }
        public void DisableSuddenTermination() { }
        public void EnableSuddenTermination() { }
    }
}
