/*
 * Holds a folder's path, file count and sync status as a folders_status row, and exposes one
 * shared comparer that orders records by how urgent their status is.
 */
using System;
using System.Collections.Generic;

using SQLite;

namespace Amazon.CloudDrive.Services.FilesSync.Model;

[Table("folders_status")]
public class FolderStatusRecord
{
    [Column("folder_path")]
    public string? FolderPath { get; set; }

    [Column("file_count")]
    public long FileCount { get; set; }

    [Column("status")]
    public SyncStatus Status { get; set; }

    public static FolderStatusComparer Comparer { get; } = new();

    public sealed class FolderStatusComparer : IComparer<FolderStatusRecord>
    {
        private Dictionary<SyncStatus, int> _statusPrecedence = new()
        {
            { SyncStatus.Errored, 0 },
            { SyncStatus.Processing, 1 },
            { SyncStatus.Waiting, 2 },
            { SyncStatus.Synced, 3 },
            { SyncStatus.None, 4 },
            { SyncStatus.Ignored, 5 },
        };

        public int Compare(FolderStatusRecord? x, FolderStatusRecord? y)
        {
            // There shouldn't be any nulls when we call Compare
            if (x is null) throw new ArgumentNullException(nameof(x));
            if (y is null) throw new ArgumentNullException(nameof(y));

            // Compare values for nulls.
            if (ReferenceEquals(x, y)) return 0;
            if (x is null) return -1;
            if (y is null) return 1;

            // Subtracting x's rank from y's makes the more urgent status compare greater: x
            // Errored (0) against y Synced (3) gives 3 - 0 = 3, so Errored ends up last in an
            // ascending sort. A status missing from the table makes the lookup throw.
            return _statusPrecedence[y.Status] - _statusPrecedence[x.Status];
        }
    }
}
