using System;
using System.IO;
using System.Threading;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// The CRC32 of a file, in lower-case hex, read in one pass: the quick hash the sync engine
    /// compares files by.
    /// </summary>
    public class FastHashService : IFastHashService
    {
        public string Compute(string filePath, CancellationToken token)
        {
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));

            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var hashStream = new HashStream(stream);
            hashStream.ComputeHash(token);
            return hashStream.Crc32Hash.ToHexString();
        }
    }
}
