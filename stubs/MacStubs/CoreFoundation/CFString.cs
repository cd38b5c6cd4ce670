// Stands in for Xamarin.Mac CoreFoundation.CFString, CoreFoundation (macOS).
using System;
using ObjCRuntime;

namespace CoreFoundation
{
    public class CFString
    {
        public static string FromHandle(IntPtr handle) => Runtime.GetNSObject(handle)?.ToString();
    }
}
