// Stands in for Xamarin.Mac Security.SecAccessible, Security (macOS keychain).
using System;

namespace Security
{
    public enum SecAccessible
    {
        Invalid = -1,
        WhenUnlocked = 0,
        AfterFirstUnlock = 1,
        Always = 2,
        WhenUnlockedThisDeviceOnly = 3,
        AfterFirstUnlockThisDeviceOnly = 4,
        AlwaysThisDeviceOnly = 5,
        WhenPasscodeSetThisDeviceOnly = 6,
    }
}
