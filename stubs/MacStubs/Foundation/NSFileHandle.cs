// Stands in for Xamarin.Mac Foundation.NSFileHandle, Foundation (macOS base framework).
using System;
using System.Linq;
using System.IO;

namespace Foundation
{
    public class NSFileHandle : NSObject
    {
        internal Stream Stream { get; set; }
        public NSData ReadDataToEndOfFile() { if (Stream == null) return new NSData(); var memory = new MemoryStream(); Stream.CopyTo(memory); return NSData.FromArray(memory.ToArray()); }
        public NSData ReadDataOfLength(nuint length) { var buffer = new byte[(int)length]; var read = Stream?.Read(buffer, 0, buffer.Length) ?? 0; return NSData.FromArray(buffer.Take(read).ToArray()); }
        public NSData AvailableData() => ReadDataToEndOfFile();
        public void CloseFile() => Stream?.Dispose();
    }
}
