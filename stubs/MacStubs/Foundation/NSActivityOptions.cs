// Stands in for Xamarin.Mac Foundation.NSActivityOptions, Foundation (macOS base framework).
using System;

namespace Foundation
{
    [Flags]
    public enum NSActivityOptions : ulong
    {
        IdleDisplaySleepDisabled = 1099511627776,
        IdleSystemSleepDisabled = 1048576,
        SuddenTerminationDisabled = 16384,
        AutomaticTerminationDisabled = 32768,
        UserInitiated = 16777215,
        Background = 255,
        LatencyCritical = 1095216660480,
    }
}
