// Stands in for Xamarin.Mac Foundation.NSDirectoryEnumerationOptions, Foundation (macOS base framework).
using System;

namespace Foundation
{
    [Flags]
    public enum NSDirectoryEnumerationOptions : ulong
    {
        None = 0,
        SkipsSubdirectoryDescendants = 1,
        SkipsPackageDescendants = 2,
        SkipsHiddenFiles = 4,
    }
}
