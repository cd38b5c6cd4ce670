/*
 * Holds photo and video counts and byte totals as one value, with each property mapped by name to
 * a SQLite column.
 */
using System.Diagnostics.CodeAnalysis;
using SQLite;

namespace Amazon.CloudDrive.Database.CloudDrive;

public struct CloudStatsValue
{
    [Column("photosCount")] public int PhotosCount { get; set; }
    [Column("photosBytes")] public long PhotosBytes { get; set; }
    [Column("videosCount")] public int VideosCount { get; set; }
    [Column("videosBytes")] public long VideosBytes { get; set; }
}
