// Stands in for Xamarin.Mac Foundation.NSData, Foundation (macOS base framework): holds a byte array.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Foundation
{
    public class NSData : NSObject, IEnumerable<byte>
    {
        readonly byte[] _bytes;
        public NSData() : this(new byte[0]) { }
        internal NSData(byte[] bytes) { _bytes = bytes ?? new byte[0]; }
        public static NSData FromArray(byte[] bytes) => new NSData((byte[])bytes.Clone());
        public static NSData FromString(string text) => new NSData(System.Text.Encoding.UTF8.GetBytes(text ?? ""));
        public static NSData FromString(string text, NSStringEncoding encoding) => FromString(text);
        public static NSData FromFile(string path) => File.Exists(path) ? new NSData(File.ReadAllBytes(path)) : null;
        public static NSData FromUrl(NSUrl url) => url?.Path == null ? null : FromFile(url.Path);
        public static NSData FromStream(Stream stream) { var memory = new MemoryStream(); stream.CopyTo(memory); return new NSData(memory.ToArray()); }
        public nuint Length => (nuint)_bytes.Length;
        public byte[] ToArray() => (byte[])_bytes.Clone();
        public Stream AsStream() => new MemoryStream(_bytes, false);
        public bool Save(string file, bool auxiliaryFile) { File.WriteAllBytes(file, _bytes); return true; }
        public bool Save(NSUrl url, bool auxiliaryFile) => Save(url.Path, auxiliaryFile);
        public IEnumerator<byte> GetEnumerator() => ((IEnumerable<byte>)_bytes).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _bytes.GetEnumerator();
        public override string ToString() => System.Text.Encoding.UTF8.GetString(_bytes);
    }
}
