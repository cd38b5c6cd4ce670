using System;
using System.IO;
using System.Threading;

namespace Amazon.CloudDrive.Helpers
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Lower-case hex MD5 of the whole stream (read from its start; the position is put back),
        /// as the cloud gives it for a file's content.
        /// </summary>
        public static string ToHashString(this Stream stream, CancellationToken cancellationToken)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            using var hashStream = new HashStream(stream, leaveOpen: true);
            if (!hashStream.ComputeHash(cancellationToken))
            {
                throw new NotSupportedException("The stream cannot seek, so its hash cannot be read ahead.");
            }
            return Convert.ToHexString(hashStream.Md5Hash).ToLowerInvariant();
        }
    }
}
