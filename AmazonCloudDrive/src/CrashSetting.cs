/*
 * Combinable crash-handling bits; RestartApp is zero, meaning no bits are set.
 */
using System;

namespace Amazon.CloudDrive
{
    [Flags]
    public enum CrashSetting
    {
        RestartApp = 0,
        ExitApp = 2,
        ShowCrash = 4
    }
}
