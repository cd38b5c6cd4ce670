// Stands in for Xamarin.Mac ObjCRuntime.Runtime, ObjCRuntime (Xamarin.Mac Objective-C bridge): objects are found by the handle the stand-in's NSObject hands out.
using System;
using Foundation;

namespace ObjCRuntime
{
    public static class Runtime
    {
        public static NSObject GetNSObject(IntPtr handle) => NSObject.Lookup(handle);
        public static T GetNSObject<T>(IntPtr handle) where T : NSObject => NSObject.Lookup(handle) as T;
    }
}
