// Stands in for Xamarin.Mac Foundation.NSFileAttributes, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public class NSFileAttributes
    {
        public ulong? Size { get; set; }
        public NSDate ModificationDate { get; set; }
        public NSDate CreationDate { get; set; }
        public NSFileType? Type { get; set; }
        public nuint? PosixPermissions { get; set; }
        public bool? Immutable { get; set; }
        public bool? ExtensionHidden { get; set; }
        public ulong? SystemNumber { get; set; }
        public ulong? SystemFileNumber { get; set; }
    }
}
