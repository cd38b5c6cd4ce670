// Stands in for Xamarin.Mac ObjCRuntime.INativeObject, ObjCRuntime (Xamarin.Mac Objective-C bridge).
using System;

namespace ObjCRuntime
{
    public interface INativeObject
    {
        NativeHandle Handle { get; }

    }
}
