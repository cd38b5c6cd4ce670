// Stands in for Xamarin.Mac Foundation.NSPipe, Foundation (macOS base framework): the output streams of the process it is given to (standard output, standard error or both).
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
        internal void Attach(Stream stream) => _read.Attach(stream);
    }
}
