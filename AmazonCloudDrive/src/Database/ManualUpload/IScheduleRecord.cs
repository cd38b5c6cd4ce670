using System;
using System.Threading;
using System.Threading.Tasks;

using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Schedules;

using JetBrains.Annotations;

using Node = Amazon.CloudDrive.Services.CloudDrive.Model.Node;

namespace Amazon.CloudDrive.Database.ManualUpload;

public interface IScheduleRecord
{
    string? ScheduleId { get; }
    string? LocalPath { get; }
    string? DestinationNodeId { get; }
    string? DriveIdentifier { get; }
    string? DriveName { get; }
    
    // this represent how long to wait in minutes, valid values
    // immediate - check files as soon as possible
    // instant - dropbox/gdrive style instant updating (per second?)
    // 15 - every 15 minutes etc
    string? Interval { get; }
    bool    IsPaused { get; }
    DateTimeOffset CreatedDate { get; }
    DateTimeOffset LastScanTime { get; }
    DateTimeOffset LastEnumerationTime { get; }
    DateTimeOffset LastDeepScanTime { get; }
    ContentFilter ContentFilter { get; }

    ScheduleError ErrorCode { get; }

    DeduplicateOptions DeduplicateOptions { get; }

    ConflictResolution ConflictResolution { get; }

    /// <summary>
    /// Token that stops the schedule's work; RequestCancellation trips it and ResetCancellation
    /// reuses the schedule afterwards.
    /// </summary>
    CancellationToken Token { get; }

    public void RequestCancellation();

    void ResetCancellation();
    
    /// <summary>
    /// Resolves the destination cloud node through the path mapper; it is asynchronous because this
    /// may need network calls.
    /// </summary>
    Task LoadDestinationNode( IBackupPathMapper backupPathMapper );
}
