/*
 * Renames clashing downloads in two places. Before download, ResolveChildrenNameConflicts rewrites
 * the names of a folder's children in place. At move time, ResolveConflictAtMoveTime returns null
 * when the existing file already holds the download, or else the first numbered path that is free.
 * File hashes stay cached by path until ClearCache runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.ManualDownload
{
    /// <summary>
    /// Gives clashing downloads free names of the form "name (n).ext". Siblings whose names differ
    /// only in case clash too, as on a case-insensitive disk. At move time an existing file with the
    /// download's MD5 is taken as the download itself; the MD5s of existing files are cached by path.
    /// </summary>
    public class DownloadFilesConflictResolver : IDownloadFilesConflictResolver
    {
        private readonly ConcurrentDictionary<string, string> _md5ByPath = new ConcurrentDictionary<string, string>();

        public void ResolveChildrenNameConflicts(List<Node> children, string destinationDirectory, CancellationToken cancellationToken)
        {
            // The first child with a name keeps it. Children with a null name are skipped and
            // reserve nothing.
            var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var child in children)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (child.Name == null)
                    continue;

                var name = child.Name;
                // Numbered names are reserved too. For "a.txt", "A.txt", "a.txt" the names become
                // "a.txt", "A (1).txt" and "a (2).txt", because "a (1)" clashes with "A (1)".
                for (var n = 1; !taken.Add(name); n++)
                    name = NumberedName(child.Name, n);
                child.Name = name;
            }
        }

        public string ResolveConflictAtMoveTime(string existingFilePath, string downloadMd5, CancellationToken cancellationToken)
        {
            // A null or empty download MD5 never matches, so such a download always gets a
            // numbered path.
            if (!string.IsNullOrEmpty(downloadMd5) && string.Equals(GetMd5(existingFilePath), downloadMd5, StringComparison.OrdinalIgnoreCase))
                return null;

            var directory = Path.GetDirectoryName(existingFilePath) ?? string.Empty;
            var fileName = Path.GetFileName(existingFilePath);
            for (var n = 1; ; n++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Both files and folders block a candidate name, and numbering starts at 1.
                var candidate = Path.Combine(directory, NumberedName(fileName, n));
                if (!File.Exists(candidate) && !Directory.Exists(candidate))
                    return candidate;
            }
        }

        public void ClearCache()
        {
            _md5ByPath.Clear();
        }

        private static string NumberedName(string name, int n)
        {
            // Only the last extension is kept after the number: "report.tar.gz" becomes
            // "report.tar (1).gz", and "notes" becomes "notes (1)".
            var extension = Path.GetExtension(name);
            return $"{Path.GetFileNameWithoutExtension(name)} ({n}){extension}";
        }

        private string GetMd5(string path)
        {
            return _md5ByPath.GetOrAdd(path, p =>
            {
                using var stream = File.OpenRead(p);
                return Convert.ToHexString(MD5.HashData(stream)).ToLowerInvariant();
            });
        }
    }
}
