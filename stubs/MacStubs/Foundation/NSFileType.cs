// Stands in for Xamarin.Mac Foundation.NSFileType, Foundation (macOS base framework).
using System;
using System.IO;

namespace Foundation
{
    public enum NSFileType
    {
        Directory,
        Regular,
        SymbolicLink,
        Socket,
        CharacterSpecial,
        BlockSpecial,
        Unknown,
    }
}
