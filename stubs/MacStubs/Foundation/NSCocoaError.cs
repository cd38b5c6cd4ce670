// Stands in for Xamarin.Mac Foundation.NSCocoaError, Foundation (macOS base framework).
using System;

namespace Foundation
{
    /// <summary>
    /// Cocoa error codes with the platform's values, but only a few of them.
    /// </summary>
    public enum NSCocoaError : long
    {
        None = 0,
        FileNoSuchFile = 4,
        FileLocking = 255,
        FileReadUnknown = 256,
        FileReadNoPermission = 257,
        FileReadInvalidFileName = 258,
        FileReadNoSuchFile = 260,
        FileWriteNoPermission = 513,
        FileWriteInvalidFileName = 514,
        FileWriteOutOfSpace = 640,
    }
}
