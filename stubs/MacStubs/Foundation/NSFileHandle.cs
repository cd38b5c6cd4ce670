// Stands in for Xamarin.Mac Foundation.NSFileHandle, Foundation (macOS base framework).
using System;
using System.Linq;
using System.IO;

namespace Foundation
{
    public class NSFileHandle : NSObject
    {
        readonly System.Collections.Generic.List<Stream> _streams = new System.Collections.Generic.List<Stream>();
        /// <summary>A pipe's read end takes each stream written into the pipe (a process's output and its errors).</summary>
        internal void Attach(Stream stream) { lock (_streams) _streams.Add(stream); }
        /// <summary>Reads every stream to its end, side by side so that none blocks its writer, in the order they were attached.</summary>
        public NSData ReadDataToEndOfFile()
        {
            Stream[] streams;
            lock (_streams) { streams = _streams.ToArray(); _streams.Clear(); }
            var reads = streams.Select(s => System.Threading.Tasks.Task.Run(() => { var memory = new MemoryStream(); s.CopyTo(memory); return memory.ToArray(); })).ToArray();
            return NSData.FromArray(reads.SelectMany(r => r.Result).ToArray());
        }
        public NSData AvailableData() => ReadDataToEndOfFile();
    }
}
