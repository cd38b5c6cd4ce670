// Stands in for Xamarin.Mac Foundation.AEEventClass, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public enum AEEventClass : uint
    {
        Kernel = 1634039412,
        Application = 1634758764,
        AppleEvent = 1634039412,
        Internet = 1196773964,
    }
}
