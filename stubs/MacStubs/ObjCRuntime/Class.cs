// Stands in for Xamarin.Mac ObjCRuntime.Class, ObjCRuntime (Xamarin.Mac Objective-C bridge).
using System;

namespace ObjCRuntime
{
    public class Class
    {
        public Class(Type type) { Name = type.Name; }
        public Class(string name) { Name = name; }
        public string Name { get; }
    }
}
