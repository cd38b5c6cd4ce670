/*
 * Makes a schedule record writable. The read-only base properties are redeclared with new so they
 * gain setters, and the filter, error, dedup and conflict settings get setters too. The redeclared
 * strings are non-nullable, unlike their nullable base versions.
 */
using System;
using Amazon.CloudDrive.Services.Schedules;

namespace Amazon.CloudDrive.Database.ManualUpload;

public interface IMutableScheduleRecord : IScheduleRecord
{
    new string ScheduleId { get; set; }

    new string LocalPath { get; set; }

    new string DestinationNodeId { get; set; }

    new string DriveIdentifier { get; set; }

    new string DriveName { get; set; }

    new string Interval { get; set; }

    new bool IsPaused { get; set; }

    new DateTimeOffset LastDeepScanTime { get; set; }

    new DateTimeOffset LastEnumerationTime { get; set; }

    new DateTimeOffset LastScanTime { get; set; }
    
    ContentFilter ContentFilter { get; set; }

    ScheduleError ErrorCode { get; set; }

    DeduplicateOptions DeduplicateOptions { get; set; }

    ConflictResolution ConflictResolution { get; set; }
}
