// Stands in for Xamarin.Mac AppKit.NSApplicationTerminateReply, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSApplicationTerminateReply : ulong
    {
        Cancel = 0,
        Now = 1,
        Later = 2,
    }
}
