/*
 * Declares the scanning entry points: deep and quick scans for a schedule record, single file
 * events, one-time media import, one-time backup paths and media search, with cancellation for
 * schedule and manual-upload enumeration. OnNeedsRequeue publishes backup scan requests to
 * subscribers, and IsAnyScheduleEnumerating and IsManualUploadsEnumerating report activity.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.Diagnostics;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.ManualUpload;
using static Amazon.CloudDrive.Services.Scheduler;
using Amazon.CloudDrive.Services.Schedules;

namespace Amazon.CloudDrive.Services.Enumeration;

public interface IEnumerationService : IDisposable
{
    IObservable<BackupScanRequest> OnNeedsRequeue { get; }
    Task DeepScan(IScheduleRecord record);
    Task QuickScan(IScheduleRecord record, DateTimeOffset? nextUploadTime = null);
    bool IsAnyScheduleEnumerating { get; }
    Task CancelScheduleEnumeration(IScheduleRecord record);
    void ProcessFileEvent(string fileSystemPath, TargetType targetType, IScheduleRecord scheduleRecord);

    Task OneTimeMediaImport(IEnumerable<string> paths);

    void EnumerateOneTimeBackupUploadPaths(IEnumerable<string> paths, string destinationNodeId = null);
    bool EnumerateSearchForMediaFiles(IEnumerable<string> paths);
    bool IsManualUploadsEnumerating {get;}
    /// <summary>
    /// A ManualResetEvent stays signaled until it is reset, so every waiter is released while it is
    /// set.
    /// </summary>
    ManualResetEvent ManualUploadsIdleEvent { get; }
    Task CancelManualUploadEnumeration();
}
