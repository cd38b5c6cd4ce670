using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Reads the change feed, a sequence of JSON documents sent back to back, one top-level
    /// object at a time. Anything between the objects (newlines, separators) is skipped.
    /// </summary>
    public sealed class GetChangesStreamReader : IDisposable
    {
        private readonly StreamReader _reader;

        public GetChangesStreamReader(Stream stream)
        {
            _reader = new StreamReader(stream ?? throw new ArgumentNullException(nameof(stream)), Encoding.UTF8, true, 4096, true);
        }

        /// <summary>
        /// True once no further object starts in the stream.
        /// </summary>
        public bool EndOfStream
        {
            get
            {
                int next;
                while ((next = _reader.Peek()) >= 0 && next != '{')
                {
                    _reader.Read();
                }
                return next < 0;
            }
        }

        /// <summary>
        /// A reader over the next complete top-level object of the stream.
        /// </summary>
        public JsonTextReader GetJsonTextReader()
        {
            var document = new StringBuilder();
            var depth = 0;
            var inString = false;
            var escaped = false;
            int next;
            while ((next = _reader.Read()) >= 0)
            {
                var c = (char)next;
                if (depth == 0 && c != '{')
                {
                    continue;
                }
                document.Append(c);
                if (inString)
                {
                    if (escaped) escaped = false;
                    else if (c == '\\') escaped = true;
                    else if (c == '"') inString = false;
                }
                else if (c == '"') inString = true;
                else if (c == '{') depth++;
                else if (c == '}' && --depth == 0) break;
            }
            if (depth != 0)
            {
                throw new EndOfStreamException("The change feed ended inside a document.");
            }
            return new JsonTextReader(new StringReader(document.ToString()));
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
