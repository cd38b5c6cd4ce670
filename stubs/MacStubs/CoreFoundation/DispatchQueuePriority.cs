// Stands in for Xamarin.Mac CoreFoundation.DispatchQueuePriority, CoreFoundation (macOS).
using System;

namespace CoreFoundation
{
    public enum DispatchQueuePriority
    {
        High = 2,
        Default = 0,
        Low = -2,
        Background = -32768,
    }
}
