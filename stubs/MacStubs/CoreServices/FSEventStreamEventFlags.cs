// Stands in for Xamarin.Mac CoreServices.FSEventStreamEventFlags, CoreServices (macOS file events).
using System;

namespace CoreServices
{
    [Flags]
    public enum FSEventStreamEventFlags : uint
    {
        None = 0,
        MustScanSubDirs = 1,
        UserDropped = 2,
        KernelDropped = 4,
        EventIdsWrapped = 8,
        HistoryDone = 16,
        RootChanged = 32,
        Mount = 64,
        Unmount = 128,
        ItemCreated = 256,
        ItemRemoved = 512,
        ItemInodeMetaMod = 1024,
        ItemRenamed = 2048,
        ItemModified = 4096,
        ItemFinderInfoMod = 8192,
        ItemChangeOwner = 16384,
        ItemXattrMod = 32768,
        ItemIsFile = 65536,
        ItemIsDir = 131072,
        ItemIsSymlink = 262144,
    }
}
