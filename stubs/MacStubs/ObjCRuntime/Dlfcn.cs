// Stands in for Xamarin.Mac ObjCRuntime.Dlfcn, ObjCRuntime (Xamarin.Mac Objective-C bridge): no Apple library can be opened here, so every lookup answers null.
using System;

namespace ObjCRuntime
{
    public static class Dlfcn
    {
        public static IntPtr dlopen(string path, int mode) => IntPtr.Zero;
        public static string dlerror() => "dlopen: no macOS frameworks on this machine";
        public static IntPtr GetIntPtr(IntPtr handle, string symbol) => IntPtr.Zero;
    }
}
