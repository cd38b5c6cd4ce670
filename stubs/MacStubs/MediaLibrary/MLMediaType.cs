// Stands in for Xamarin.Mac MediaLibrary.MLMediaType, MediaLibrary (macOS Photos library).
using System;

namespace MediaLibrary
{
    [Flags]
    public enum MLMediaType : ulong
    {
        Audio = 1,
        Image = 2,
        Movie = 4,
    }
}
