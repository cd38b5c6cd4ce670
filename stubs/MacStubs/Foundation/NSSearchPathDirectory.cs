// Stands in for Xamarin.Mac Foundation.NSSearchPathDirectory, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public enum NSSearchPathDirectory : ulong
    {
        ApplicationDirectory = 1,
        LibraryDirectory = 5,
        UserDirectory = 7,
        DocumentationDirectory = 8,
        DocumentDirectory = 9,
        DesktopDirectory = 12,
        CachesDirectory = 13,
        ApplicationSupportDirectory = 14,
        DownloadsDirectory = 15,
        MoviesDirectory = 17,
        MusicDirectory = 18,
        PicturesDirectory = 19,
        SharedPublicDirectory = 21,
    }
}
