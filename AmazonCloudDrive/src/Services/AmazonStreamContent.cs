/*
 * Copies a caller's stream into an HTTP request body one buffer at a time. The token given at
 * construction is passed to every read and write, so a cancelled upload stops partway through the
 * body. When the source can seek, the content length is the part still unread.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Stream content sent in buffers of a given size that stops as soon as the token is cancelled.
    /// The stream stays with the caller.
    /// </summary>
    public class AmazonStreamContent : HttpContent
    {
        private readonly Stream _stream;
        private readonly int _bufferSize;
        private readonly CancellationToken _cancellationToken;

        public AmazonStreamContent(Stream stream, int bufferSize, CancellationToken cancellationToken)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
            // A zero or negative size falls back to 81920 bytes.
            _bufferSize = bufferSize > 0 ? bufferSize : 81920;
            _cancellationToken = cancellationToken;
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            var buffer = new byte[_bufferSize];
            int read;
            // The loop ends when a read returns 0, so copying starts at the stream's current
            // position and runs to its end.
            while ((read = await _stream.ReadAsync(buffer, 0, buffer.Length, _cancellationToken).ConfigureAwait(false)) > 0)
            {
                await stream.WriteAsync(buffer, 0, read, _cancellationToken).ConfigureAwait(false);
            }
        }

        protected override bool TryComputeLength(out long length)
        {
            if (_stream.CanSeek)
            {
                // Only the bytes left from the current position count: a 1000-byte stream at
                // position 200 announces 800. An unseekable stream returns false and leaves the
                // length unknown.
                length = _stream.Length - _stream.Position;
                return true;
            }
            length = 0;
            return false;
        }
    }
}
