/*
 * Adds and removes file system watchers per path and exposes their changes and errors as two
 * observable streams.
 */
using DynamicData;
using System;

namespace Amazon.CloudDrive.Services.Schedules;

public interface IBackupWatcherService
{
    IObservable<BackupWatcherChange> BackupChangedSubject { get; }
    IObservable<BackupWatcherError> WatcherOnErrorSubject { get; }

    void AddFileSystemWatcherForPath(string path);

    void RemoveFileSystemWatcherForPath(string path);
}
