// Stands in for Xamarin.Mac Foundation.NSPipe, Foundation (macOS base framework): the output stream of the process it is given to.
using System;
using System.IO;

namespace Foundation
{
    public class NSPipe : NSObject
    {
        readonly NSFileHandle _read = new NSFileHandle();
        public NSPipe() { }
        public static NSPipe Create() => new NSPipe();
        public NSFileHandle ReadHandle => _read;
        public NSFileHandle WriteHandle { get; } = new NSFileHandle();
        internal void Attach(Stream stream) => _read.Stream = stream;
    }
}
