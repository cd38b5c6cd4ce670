/*
 * Fetches a cloud file's content into a working file, splitting anything over PartSize into byte
 * ranges that run at most MaxParallelParts at a time. The working file is created empty first;
 * then each part opens it on its own and writes at its own offset, so parts may finish in any
 * order. Download returns null when a part reports failure or the final length differs from the
 * node size, while an exception thrown by a part propagates out of Download instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.ManualDownload
{
    /// <summary>
    /// Downloads a file node into a working file. A file larger than one part is fetched as byte
    /// ranges, several at a time, each written at its own offset; the result is null when a part
    /// fails or the written length is not the node's size.
    /// </summary>
    public class ParallelDownloadManager
    {
        private const long PartSize = 8 * 1024 * 1024;
        private const int MaxParallelParts = 4;

        private readonly ICloudDriveService _cloudDriveService;
        private readonly ILogger _logger;

        public ParallelDownloadManager([NotNull] ICloudDriveService cloudDriveService, [NotNull] ILogger logger)
        {
            _cloudDriveService = cloudDriveService ?? throw new ArgumentNullException(nameof(cloudDriveService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        [ItemCanBeNull]
        public async Task<DownloadedFile> Download([NotNull] Node node, [NotNull] FileInfo workingFile, [NotNull] FileInfo destinationFile, CancellationToken cancellationToken)
        {
            // A node without ContentProperties counts as size 0: it is fetched in one request and
            // the length check below is skipped.
            var size = node.ContentProperties?.Size ?? 0;
            var parts = new List<(long? From, long? To)>();
            // Ranges are inclusive: 20 MiB gives (0, 8388607), (8388608, 16777215) and (16777216,
            // 20971519), while a single part with null bounds asks for the whole file.
            if (size <= PartSize)
                parts.Add((null, null));
            else
                for (long from = 0; from < size; from += PartSize)
                    parts.Add((from, Math.Min(from + PartSize, size) - 1));

            // Creates or truncates the file so DownloadPart can open it with FileMode.Open;
            // ReadWrite sharing lets the parts hold it open at the same time.
            using (new FileStream(workingFile.FullName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
            }

            using var slots = new SemaphoreSlim(MaxParallelParts);
            var results = await Task.WhenAll(parts.Select(async part =>
            {
                // The slot is released in finally, so a part that fails or throws does not block
                // the ones still waiting.
                await slots.WaitAsync(cancellationToken).ConfigureAwait(false);
                try
                {
                    return await DownloadPart(node.NodeId, workingFile.FullName, part.From, part.To, cancellationToken).ConfigureAwait(false);
                }
                finally
                {
                    slots.Release();
                }
            })).ConfigureAwait(false);

            // FileInfo caches Length, and without Refresh the check would read the value from
            // before the download.
            workingFile.Refresh();
            if (results.Any(ok => !ok) || (size > 0 && workingFile.Length != size))
            {
                _logger.Warning("Download of {nodeId} to {destination} failed", node.NodeId, destinationFile.FullName);
                return null;
            }

            return new DownloadedFile(workingFile);
        }

        private async Task<bool> DownloadPart(string nodeId, string path, long? from, long? to, CancellationToken cancellationToken)
        {
            var response = await _cloudDriveService.DownloadFile(nodeId, from, to, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode || response.Data == null)
                return false;

            using (var content = response.Data)
            using (var output = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                // Null From is the single whole-file part, so it is written from the start of the
                // file.
                output.Seek(from ?? 0, SeekOrigin.Begin);
                await content.CopyToAsync(output, 81920, cancellationToken).ConfigureAwait(false);
            }

            return true;
        }
    }
}
